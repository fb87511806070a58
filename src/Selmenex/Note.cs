/*
 * Note values from whole (0) down to thirty-second (5), in halving order.
 */
namespace Selmenex
{
    public enum Note
    {
        WholeNote,
        HalfNote,
        QuarterNote,
        EightNote,
        SixteenthNote,
        ThirtySecondNote
    }
}
