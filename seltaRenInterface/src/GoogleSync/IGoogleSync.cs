/*
 * Synchronizes tasks and appointments with a remote service and handles sharing between accounts.
 * Both sync methods take the full local lists plus the hash codes of deleted items, and report
 * success as a bool with message and details strings.
 */
using System;
using System.Collections.Generic;
using seltaRenInterface.Data;

namespace seltaRenInterface.GoogleSync
{
    public interface IGoogleSync
    {
        #region LOCAL TO SERVER
        /// <summary>
        /// Returns the resulting lists through allTask and allAppointment; being out parameters,
        /// they must be assigned even when the method returns false.
        /// </summary>
        bool SyncFromServer(List<ITask> currentAllTask,
                            List<string> deleteTaskHashCode,
                            List<IAppointment> currentAllAppointment,
                            List<string> deleteAppointmentHashCode,
                            out List<ITask> allTask,
                            out List<IAppointment> allAppointment,
                            out String message,
                            out String details);

        bool SyncToServer(List<ITask> allTask,
                            List<string> deleteTaskHashCode,
                            List<IAppointment> allAppointment,
                            List<string> deleteAppointmentHashCode,
                            out String message,
                            out String details);
        #endregion

        bool Share(string toAccount, out string errorMessage, out string details);


        List<string> getSharedAccount();

        List<IAppointment> getAllSharedAppointment(List<string> account);
    }
}
