/*
 * The orders the stream statistics can sort their level rows and item rows by; clicking a column
 * header again reverses it.
 */
namespace QuateVia.statistics
{
    public enum StreamStatsSorting
    {
        index,
        indexReversed,
        time,
        timeReversed,
        percentage,
        percentageReversed,
        timesPlayed,
        timesPlayedReversed,
    }

    public enum ItemStatsSorting
    {
        name,
        nameReversed,
        percentage,
        percentageReversed,
        times,
        timesReversed,
    }
}
