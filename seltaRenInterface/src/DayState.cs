/*
 * Marks what a calendar day holds; NORMAL is 0, so default(DayState) is NORMAL.
 */
namespace seltaRenInterface
{
    public enum DayState
    {
        NORMAL,
        DUEDATE,
        APPOINTMENT,
        DUEDATE_AND_APPOINTMENT
    }
}
