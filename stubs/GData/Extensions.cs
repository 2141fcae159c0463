// Stand-in for the Google Data client library (Google.GData.Extensions) and the calendar server it
// spoke to; neither is available any more. It holds only the members GoogleSync calls.
using System;

namespace Google.GData.Extensions
{
    public class When
    {
        public When()
        {
        }

        public When(DateTime start, DateTime end)
        {
            StartTime = start;
            EndTime = end;
        }

        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
    }

    public class Where
    {
        public string ValueString { get; set; }
    }

    /// <summary>
    /// iCalendar text: DTSTART, DTEND and RRULE lines.
    /// </summary>
    public class Recurrence
    {
        public string Value { get; set; }
    }

    public class Reminder
    {
        public enum ReminderMethod
        {
            popup
        }

        public ReminderMethod Method { get; set; }
        public int Minutes { get; set; }
    }

    /// <summary>
    /// Set on an instance that overrides one occurrence of a repeating event.
    /// </summary>
    public class OriginalEvent
    {
    }
}
