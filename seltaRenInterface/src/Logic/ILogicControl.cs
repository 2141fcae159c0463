using System;
using System.Collections.Generic;
using System.Net;
using seltaRenInterface.Data;

namespace seltaRenInterface.Logic
{
    #region SeltaRenEvent

    /// <summary>
    /// Carries no data; subscribers treat it as a signal to redraw from the logic layer's current
    /// state.
    /// </summary>
    public class UIUpdateEvent : EventArgs
    {
        public UIUpdateEvent()
        {}
    }
    public class HourUpdateEvent : EventArgs
    {
        public HourUpdateEvent()
        {}
    }
    public class WarningEvent : EventArgs
    {
        public WarningEvent()
        {}
    }
    public class TaskUpdateEvent : EventArgs
    {
        public TaskUpdateEvent()
        {}
    }
    public class TagUpdateEvent : EventArgs
    {
        public TagUpdateEvent()
        {}
    }
    /// <summary>
    /// Derives from TaskUpdateEvent so OnTaskUpdate handlers receive it and can downcast for the
    /// move details.
    /// </summary>
    public class TaskSetDoneUpdateEvent : TaskUpdateEvent
    {
        private int id;
        private bool isDone;
        /// <summary>
        /// Position of the task among its siblings before the done state changed.
        /// </summary>
        private int srcPos;
        /// <summary>
        /// Position after the change, letting a view move one row instead of rebuilding the list.
        /// </summary>
        private int dstPos;
        /// <summary>
        /// The parameterless form leaves every field at zero and false.
        /// </summary>
        public TaskSetDoneUpdateEvent() : base()
        {}
        public TaskSetDoneUpdateEvent(int id, bool isDone, int srcPos, int dstPos) : base()
        {
            this.id = id;
            this.isDone = isDone;
            this.srcPos = srcPos;
            this.dstPos = dstPos;
        }
        public int ID { get { return id; } }
        public bool IsDone { get { return isDone; } }
        public int SrcPos { get { return srcPos; } }
        public int DstPos { get { return dstPos; } }
    }
    /// <summary>
    /// Also raised through OnTaskUpdate; handlers can tell a sync refresh apart by its type.
    /// </summary>
    public class TaskSyncUpdateEvent : TaskUpdateEvent
    {
        public TaskSyncUpdateEvent()
            : base()
        { }
    }

    #endregion

    public interface ILogicControl
    {
        #region List

        #region getters and setters

        event EventHandler<UIUpdateEvent> OnUIUpdate;
        event EventHandler<HourUpdateEvent> OnHourUpdate;
        event EventHandler<WarningEvent> OnWarning;
        event EventHandler<TaskUpdateEvent> OnTaskUpdate;
        event EventHandler<TagUpdateEvent> OnTagUpdate;

        /// <summary>
        /// Subtasks hang off this root, and each task's ParentID refers back to its parent.
        /// </summary>
        ITask RootTask
        { get; set; }

        List<ITask> TaskList
        { get; set; }

        /// <summary>
        /// Keyed by task ID, so IDs must be unique across the whole tree.
        /// </summary>
        Dictionary<int, ITask> TaskMapping
        { get; set; }

        List<IAppointment> AppointmentList
        { get; set; }

        Dictionary<int, IAppointment> AppointmentMapping
        { get; set; }

        /// <summary>
        /// Maps each shared account to whether its appointments are shown.
        /// </summary>
        Dictionary<string, bool> AccountDisplay
        { get; set; }

        bool IsSourceDisplay
        { get; set; }

        Dictionary<int, string> TagMapping
        { get; set; }

        #endregion

        #region getter

        ITask GetTaskRoot();
        ITask GetTaskByID(int ID);
        DayState GetDayState(DateTime day);
        List<IAppointment> GetAppointmentsByDay(DateTime day);

        #endregion

        #region modification

        /// <summary>
        /// This overload takes an explicit ID, for rebuilding a task under a known ID.
        /// </summary>
        ITask AddTask(DateTime dueDate, PriorityType priority,
                        string title, string description,
                        int parentID, int position, int tag, int ID);
        ITask AddTask(DateTime dueDate, PriorityType priority,
                        string title, string description,
                        int parentID, int position, int tag);
        void RemoveTask(int taskID);
        void EditTask(int taskID, DateTime dueDate, PriorityType priority,
                        string title, string description, int tag);
        void SetDoneTask(int taskID, bool isDone);
        void MovePosition(int taskID, int destPos);
        IAppointment AddAppointment(DateTime startTime, DateTime endTime,
            string title, string description,
            string location, RepeatType repeat,
            WarningType warning, int tag, int ID);
        IAppointment AddAppointment(DateTime startTime, DateTime endTime,
            string title, string description,
            string location, RepeatType repeat,
            WarningType warning, int tag);
        void RemoveAppointment(int appID);
        void EditAppointment(int appID, DateTime startTime, DateTime endTime,
                    string title, string description,
                    string location, RepeatType repeat,
                    WarningType warning, int tag);
        /// <summary>
        /// On false, message explains why the time range was rejected.
        /// </summary>
        bool IsAppointmentValid(DateTime startTime, DateTime endTime, out string message);
        /// <summary>
        /// Takes the appointment ID so the check can treat its own current slot apart from the
        /// rest.
        /// </summary>
        bool IsEditAppointmentValid(int appID, DateTime startTime, DateTime endTime, out string message);

        List<ITask> GetTaskListByTag(List<int> tag);
        List<IAppointment> GetAppointmentListByTag(List<int> tag);

        #endregion

        #region restore

        void RestoreLastAppointment();
        void RestoreAppointments(List<IAppointment> appRestores);
        ITask GetLastRestoredTask();
        IAppointment GetLastRestoredAppointment();
        bool DeleteTaskFromRestoreList(ITask task);
        bool DeleteAppointmentFromRestoreList(IAppointment app);
        /// <summary>
        /// Returns the tag ID that the restored item's label resolves to.
        /// </summary>
        int UpdateRestoredTag(string taglabel);
        bool IsRestoreTaskEnabled();

        bool IsRestoreAppointmentEnabled();
        void DeleteAllRestoredAppointments();
        void DeleteAllRestoredTasks();

        #endregion

        #endregion

        #region Network

        /// <summary>
        /// Takes an Object so it can serve as a thread or callback entry point.
        /// </summary>
        void GetEventsFrom(Object data);
        
        #endregion

        #region Google Sync

        bool SetProxy(WebProxy myProxy);
        WebProxy GetProxy();
        string GetUserAccount();
        string GetUserPassword();
        void SaveUserAccount(string userAccount);
        void SaveUserPassword(string userPassword);
        /// <summary>
        /// Object parameter for the same reason as GetEventsFrom.
        /// </summary>
        void SyncToServer(Object data);
        void SyncFromServer(Object data);
        void SetMetaData(string key, string value);
        string GetMetaData(string key);

        #endregion

        string GetDueDateToolTip(DateTime day);

        #region Tag

        int AddTagType(string label);
        void RemoveTagType(int id);
        void UpdateTagType(int id,string new_label);

        #endregion

        #region Summary

        void Summary(string outputFileName,
            DateTime startTime, DateTime endTime,
            bool isApptSummarized, List<Int32> apptTag,
            bool isTaskSummarized, List<Int32> taskTag);

        #endregion

        #region For CUI control: ChangeToAppointment

        /// <summary>
        /// The caller supplies the fields a task lacks: times, location and warning.
        /// </summary>
        IAppointment ChangeTaskToAppointment(ITask task, DateTime startTime,
                        DateTime endTime, string location,
                        WarningType warning);

        #endregion

        #region For CUI control: ChangeToTask

        ITask ChangeAppointmentToTask(IAppointment task);

        #endregion

        #region Sharing Resource
        void Share(Object data);
        List<string> getSharedAccount(string user, string pwd);
        List<IAppointment> getAllSharedAppointment(List<String> account);
        List<IAppointment> getSharedAppointmentByAccount(string account);
        /// <summary>
        /// isSourceDisplay controls the public resource account separately from the per-account
        /// map.
        /// </summary>
        void SetAccountDisplay(Dictionary<string, bool> accountDisplay, bool isSourceDisplay);
        void Subscribe(string fromAccount);

        #endregion

        #region Data Control
        IDataControl GetDataControl();
        /// <summary>
        /// Wipes all tasks, appointments and tags held by the logic layer.
        /// </summary>
        void ClearAll();
        #endregion
    }
}
