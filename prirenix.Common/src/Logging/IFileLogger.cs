using System.IO;
using prirenix.Common.Annotations;

namespace prirenix.Common.Logging
{
    /// <summary>
    /// Represents a logger that writes to a log file.
    /// </summary>
    [PublicAPI]
    public interface IFileLogger : ISimpleLogTarget
    {
        /// <summary>
        /// Gets or sets the name of the log file.
        /// </summary>
        [CanBeNull]
        string FileName { get; set; }

        /// <summary>
        /// Gets the log file info.
        /// </summary>
        [NotNull]
        FileInfo LogFile { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the log file should be recorded with the executable as
        /// the base directory, otherwise it is recorded in the user's application data as a base directory.
        /// Defaults to <c>false</c>.
        /// </summary>
        bool LogWithExe { get; set; }

        /// <summary>
        /// Gets or sets the name of the top level log folder as a directory within the user's
        /// ApplicationData directory (e.g. within <c>C:\Documents and Settings\user\Local Settings\Application Data</c>).
        /// </summary>
        [CanBeNull]
        string TopLevelLogFolderName { get; set; }

        /// <summary>
        /// Gets or sets the log directory info where the log file should be stored.  Defaults
        /// to the user's application data directory.
        /// </summary>
        [NotNull]
        DirectoryInfo LogDirectory { get; set; }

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
    }
}
