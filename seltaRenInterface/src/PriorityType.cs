/*
 * Task importance in ascending order; LOW is 0 and therefore the default value.
 */
namespace seltaRenInterface
{
    public enum PriorityType
    {
        LOW,
        NORMAL,
        HIGH
    }
}
