/*
 * Appointment reminder setting; NONE is 0 and thus the default.
 */
namespace seltaRenInterface
{
    public enum WarningType
    {
        NONE,
        FIVE_MINUTES,
        TEN_MINUTES,
        HALF_HOUR
    }
}
