/*
 * How an appointment recurs; ONCE is 0, so default(RepeatType) means no repeat.
 */
namespace seltaRenInterface
{
    public enum RepeatType
    {
        ONCE,
        DAILY,
        WEEKLY,
        MONTHLY
    }
}
