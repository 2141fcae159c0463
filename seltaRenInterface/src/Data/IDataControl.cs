/*
 * Defines the storage contract beneath the logic layer: task and appointment lists with single and
 * batch add, update and remove, string metadata by key, tag id-to-label mappings, per-account
 * display flags and a separate list of restorable items. Deleted items are also exposed as lists
 * of hash-code strings, which is the same shape the sync interface takes for deleted items.
 */
using System;
using System.Collections.Generic;

namespace seltaRenInterface.Data
{
    public interface IDataControl
    {
        /* Task Relative Operations */
        List<ITask> GetAllTasks();
        List<IAppointment> GetAllAppointments();
        List<IAppointment> GetAppointmentsByDay(DateTime day);
        List<IAppointment> GetAppointmentsByMonth(DateTime month);
        void AddTask(ITask task);
        void RemoveTask(ITask task);
        void CleanAllTask();
        /// <summary>
        /// Returns string hash codes rather than task objects, matching the deleteTaskHashCode
        /// parameter of the sync methods.
        /// </summary>
        List<string> GetAllRecycleTaskHashCode();
        void UpdateTask(ITask task);

        /* Appointment Relative Operations */
        void AddAppointment(IAppointment app);
        void RemoveAppointment(IAppointment app);
        void CleanAllAppointment();
        List<string> GetAllRecycleAppointmentHashCode();
        void UpdateAppointment(IAppointment app);

        /* MetaData Operation */
        void GetMetaData(String key, out String value);
        void SetMetaData(String key, String value);

        /* Batch Apply Task */
        void AddTaskSet(List<ITask> tasklist);
        void UpdateTaskSet(List<ITask> tasklist);
        void RemoveTaskSet(List<ITask> tasklist);

        /* Batch Apply Tag */
        void AddTagDict(Dictionary<Int32, String> TagMapping);

        /* Batch Apply Appointment */
        void AddAppointmentSet(List<IAppointment> appointmentlist);

        /* Clear sync data by mark delete, prepare for a new build */
        void ClearAllTasksAndAppointments();

        /* Tag */
        int AddTagType(int id, String label);
        void RemoveTagType(int id);
        void UpdateTagType(int id, String new_label);
        Dictionary<Int32, String> GetTagDict();
        void ClearAllTagMappings();

        /* Shared Account Operations */
        Dictionary<String, bool> GetSharedAccountDisplay();
        void SetAccountDisplay(Dictionary<String, bool> accountDisplay);

        #region Restore

        /// <summary>
        /// Hands back the restorable appointments and, through maxID, a highest id beside them; as
        /// an out parameter, maxID must be assigned before a normal return.
        /// </summary>
        List<IAppointment> GetAllRestoredAppointments(out int maxID);

        List<ITask> GetAllRestoredTasks(out int maxID);

        void AddRestoredTask(ITask task, int index);

        void RemoveRestoredTask(ITask task);

        void AddRestoredAppointment(IAppointment app, int index);

        void RemoveRestoredAppointment(IAppointment app);

        void CleanAllRestoredTasks();

        void CleanAllRestoredAppointments();

        #endregion

    }
}
