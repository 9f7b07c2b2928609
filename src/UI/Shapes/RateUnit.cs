namespace TeltaLix.UI.Shapes
{
    public enum RateUnit : long
    {
        /// <summary>
        /// Each value is the unit's length in milliseconds, e.g. PerHour is 3600000.
        /// </summary>
        PerMillisecond = 1,
        PerSecond = 1000,
        PerMinute = 60000,
        PerHour = 3600000,
        PerDay = 86400000,
        PerWeek = 604800000,
        PerMonth = 2628000000,      //about 30.4 days per month
        PerYear = 31540000000       //about 365 days per year
    }
}
