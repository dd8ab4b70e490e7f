using System.ComponentModel;
using prirenix.Common.Annotations;
using prirenix.Common.Logging;

namespace prirenix.Common.Options
{
    /// <summary>
    /// <para>
    /// A necessary Generic Options Set <see cref="IOptions"/> that supports the <see cref="ILogger"/> class.
    /// This option set is a necessary part of any <see cref="IOptions"/> set that is used in conjunction with <see cref="ILogger"/>.
    /// </para>
    /// <para>
    /// An <see cref="IOptions"/> implementation may implement <see cref="ILoggerOptions"/> as a contained
    /// class.
    /// </para>
    /// <para>
    /// For example <br/>
    /// <code>
    /// public class MyOptions : IOptions
    ///   { <br/>
    ///   ... <br/>
    ///   public WorkingDir WorkingDir { get; private set; } <br/>
    ///   } <br/>
    /// </code>
    /// or
    /// <code>
    /// public class MyOptions : IOptions
    ///   { <br/>
    ///   ... <br/>
    ///   public Type GetType() { return typeof(WorkingDir); } <br/>
    ///   } <br/>
    /// </code>
    /// </para>
    /// </summary>
    [PublicAPI]
    public interface ILoggerOptions : IOptionSet, INotifyPropertyChanged
    {
        /// <summary>
        /// Gets or sets a value indicating whether to save a log.
        /// </summary>
        [UsedImplicitly]
        bool SaveLog { get; set; }

        /// <summary>
        /// Gets or sets the name of the log file.
        /// </summary>
        [UsedImplicitly]
        string LogFilename { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to rotate the log file to prevent oversize log.
        /// </summary>
        [UsedImplicitly]
        bool RotateLog { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to automatically delete old log files.
        /// </summary>
        [UsedImplicitly]
        bool DeleteOldLogs { get; set; }

        /// <summary>
        /// After how many days to start a new log file when rotating logs.
        /// </summary>
        [UsedImplicitly]
        uint RotateLogDays { get; set; }

        /// <summary>
        /// Gets the <see cref="IFileLogger"/> instance.
        /// </summary>
        [UsedImplicitly]
        IFileLogger LogFileInstance { get; }

        /// <summary>
        /// Starts the <see cref="IFileLogger"/> if <see cref="SaveLog"/> is <c>true</c>
        /// and updates the <see cref="LogFileInstance"/> with the current settings.
        /// </summary>
        void SetupFileLogger();

        /// <summary>
        /// Loads this option set's settings from file.
        /// </summary>
        /// <param name="defaultSettings">The default settings.</param>
        void LoadSettings([NotNull] ILoggerOptions defaultSettings);
    }
}
