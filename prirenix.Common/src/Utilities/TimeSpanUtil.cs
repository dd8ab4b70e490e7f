namespace prirenix.Common.Utilities
{
    /// <summary>
    /// Time unit conversions.
    /// </summary>
    public static class TimeSpanUtil
    {
        /// <summary>
        /// Converts milliseconds to seconds.
        /// </summary>
        public static double ConvertMillisecondsToSeconds(double milliseconds)
        {
            return milliseconds / 1000d;
        }
    }
}
