namespace prirenix.Common
{
    /// <summary>
    /// Holds the choices of the auto-run option sets.
    /// </summary>
    public static class AutoRunOptions
    {
        /// <summary>
        /// The ways to show automation progress.
        /// </summary>
        public enum ShowProgressStyles
        {
        }
    }
}
