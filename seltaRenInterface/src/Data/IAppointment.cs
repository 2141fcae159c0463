/*
 * Describes one calendar entry: a start and end time, a title, description and location, repeat
 * and warning settings, a numeric tag alongside its label, a string hash code and an owning
 * account, all readable and writable.
 */
using System;

namespace seltaRenInterface.Data
{
    public interface IAppointment
    {
        int ID
        { get; set; }

        DateTime StartTime
        { get; set; }

        DateTime EndTime
        { get; set; }

        String Title
        { get; set; }

        String Description
        { get; set; }

        String Location
        { get; set; }

        RepeatType Repeat
        { get; set; }

        WarningType Warning
        { get; set; }

        int Tag
        { get; set; }

        String TagLabel
        { get; set; }

        String HashCode
        { get; set; }

        /// <summary>
        /// Account the appointment belongs to; local items use seltaRenConstant.LocalAccount.
        /// </summary>
        String Account
        { get; set; }
    }
}
