namespace prirenix.Common.LegacyOptions
{
    /// <summary>
    /// The application's options: its logger settings.
    /// </summary>
    public class GlobalOptions
    {
        private readonly ILoggerOptions _loggerOptions = new LoggerOptions();

        public ILoggerOptions LoggerOptions
        {
            get { return _loggerOptions; }
        }
    }
}
