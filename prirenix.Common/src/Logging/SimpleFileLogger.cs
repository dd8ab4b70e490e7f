using System.IO;
using NLog.Targets;
using prirenix.Common.Utilities;

namespace prirenix.Common.Logging
{
    /// <summary>
    /// Writes every logged line to <see cref="LogDirectory"/>/<see cref="FileName"/>, rotating and
    /// deleting old logs through NLog's archiving.
    /// </summary>
    public class SimpleFileLogger : SimpleLogTarget, IFileLogger
    {
        private DirectoryInfo _logDirectory;

        private bool _logWithExe;

        private string _topLevelLogFolderName;

        public string FileName { get; set; }

        public FileInfo LogFile
        {
            get { return new FileInfo(Path.Combine(LogDirectory.FullName, FileName ?? AppInfo.AppName + ".log")); }
        }

        public bool LogWithExe
        {
            get { return _logWithExe; }
            set
            {
                _logWithExe = value;
                _logDirectory = null;
            }
        }

        public string TopLevelLogFolderName
        {
            get { return _topLevelLogFolderName; }
            set
            {
                _topLevelLogFolderName = value;
                _logDirectory = null;
            }
        }

        /// <summary>
        /// Defaults to the working directory that <see cref="LogWithExe"/> and
        /// <see cref="TopLevelLogFolderName"/> choose.
        /// </summary>
        public DirectoryInfo LogDirectory
        {
            get
            {
                return _logDirectory ?? (_logDirectory = new WorkingDirectory
                {
                    TopLevelWorkingFolderName = TopLevelLogFolderName,
                    WorkingWithExe = LogWithExe
                }.Info);
            }
            set { _logDirectory = value; }
        }

        public bool RotateLog { get; set; }

        public bool DeleteOldLogs { get; set; }

        public uint RotateLogDays { get; set; }

        /// <summary>
        /// A rotated log starts a new file each day; deleting old logs keeps the last
        /// <see cref="RotateLogDays"/> of them.
        /// </summary>
        protected override Target CreateTarget()
        {
            var target = new FileTarget
            {
                FileName = LogFile.FullName,
                Layout = "${longdate} ${level:uppercase=true} ${logger}: ${message}"
            };

            if (RotateLog)
            {
                target.ArchiveEvery = FileArchivePeriod.Day;
                target.ArchiveNumbering = ArchiveNumberingMode.Date;
            }

            if (DeleteOldLogs)
                target.MaxArchiveFiles = (int)RotateLogDays;

            return target;
        }
    }
}
