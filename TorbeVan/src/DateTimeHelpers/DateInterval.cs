/*
 * Lists time units from Years (0) down to Seconds (6).
 */
namespace TorbeVan.DateTimeHelpers
{
    public enum DateInterval
    {
        Years,
        Months,
        Weeks,
        Days,
        Hours,
        Minutes,
        Seconds
    }
}
