namespace TeltaLix.UI.Shapes
{
    public enum TimeoutUnit : long
    {
        /// <summary>
        /// Each value is the unit's length in milliseconds, e.g. Days is 86400000.
        /// </summary>
        Milliseconds = 1,
        Seconds = 1000,
        Minutes = 60000,
        Hours = 3600000,
        Days = 86400000,
        Weeks = 604800000,
        Months = 2628000000,      //about 30.4 days per month
        Years = 31540000000       //about 365 days per year
    }
}
