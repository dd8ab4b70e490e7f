/*
 * Holds the logger settings, tracks unsaved edits in ConfigChanged, reads and writes them as XML
 * in the working directory, and passes them to its own SimpleFileLogger. Every option setter goes
 * through SetOption, so a real change raises PropertyChanged for that option and sets
 * ConfigChanged, while loading and saving clear that flag again. SetupFileLogger must be called
 * once the settings are final, since the file logger only takes the values it is handed there.
 */
using System.IO;
using System.Xml.Serialization;
using prirenix.Common.Base;
using prirenix.Common.Logging;
using prirenix.Common.Utilities;

namespace prirenix.Common.LegacyOptions
{
    /// <summary>
    /// The logger settings of an application, saved in its working directory.
    /// </summary>
    public class LoggerOptions : NotifyPropertyChangedBase, ILoggerOptions
    {
        private const string SettingsFileName = "LoggerOptions.xml";

        private readonly IFileLogger _logFileInstance = new SimpleFileLogger();

        private bool _configChanged;

        private bool _saveLog;

        private string _logFilename = AppInfo.AppName + ".log";

        private bool _rotateLog;

        private bool _deleteOldLogs;

        private uint _rotateLogDays = 7;

        /// <summary>
        /// Left out of the XML and set through SetProperty instead of SetOption, so changing this
        /// flag never marks the settings as changed.
        /// </summary>
        [XmlIgnore]
        public bool ConfigChanged
        {
            get { return _configChanged; }
            set { SetProperty(ref _configChanged, value); }
        }

        public bool SaveLog
        {
            get { return _saveLog; }
            set { SetOption(ref _saveLog, value); }
        }

        public string LogFilename
        {
            get { return _logFilename; }
            set { SetOption(ref _logFilename, value); }
        }

        public bool RotateLog
        {
            get { return _rotateLog; }
            set { SetOption(ref _rotateLog, value); }
        }

        public bool DeleteOldLogs
        {
            get { return _deleteOldLogs; }
            set { SetOption(ref _deleteOldLogs, value); }
        }

        public uint RotateLogDays
        {
            get { return _rotateLogDays; }
            set { SetOption(ref _rotateLogDays, value); }
        }

        [XmlIgnore]
        public IFileLogger LogFileInstance
        {
            get { return _logFileInstance; }
        }

        private static FileInfo SettingsFile
        {
            // Built anew on each access, so Exists reflects the file as it is at that moment.
            get { return new FileInfo(Path.Combine(new WorkingDirectory().Info.FullName, SettingsFileName)); }
        }

        /// <summary>
        /// Reads the saved settings; with nothing saved, the current values stay.
        /// </summary>
        public void LoadSettings()
        {
            if (!SettingsFile.Exists)
                return;

            using (var stream = SettingsFile.OpenRead())
            {
                // CopyFrom goes through the option setters, which set ConfigChanged, so the flag
                // is cleared afterwards.
                CopyFrom((ILoggerOptions)new XmlSerializer(typeof(LoggerOptions)).Deserialize(stream));
            }
            ConfigChanged = false;
        }

        /// <summary>
        /// Reads the saved settings, or takes the given defaults when nothing is saved yet.
        /// </summary>
        public void LoadSettings(ILoggerOptions defaultSettings)
        {
            // When no file exists, copying the defaults leaves ConfigChanged set if any default
            // differs from the current value, so the defaults count as unsaved until SaveSettings
            // runs.
            if (SettingsFile.Exists)
                LoadSettings();
            else
                CopyFrom(defaultSettings);
        }

        public void SaveSettings()
        {
            // File.Create overwrites any earlier settings file.
            using (var stream = File.Create(SettingsFile.FullName))
            {
                new XmlSerializer(typeof(LoggerOptions)).Serialize(stream, this);
            }
            ConfigChanged = false;
        }

        /// <summary>
        /// Hands the current values to <see cref="LogFileInstance"/> and activates it when
        /// <see cref="SaveLog"/> is true.
        /// </summary>
        public void SetupFileLogger()
        {
            LogFileInstance.FileName = LogFilename;
            LogFileInstance.RotateLog = RotateLog;
            LogFileInstance.DeleteOldLogs = DeleteOldLogs;
            LogFileInstance.RotateLogDays = RotateLogDays;

            // When SaveLog is false the logger's activation is left as it is; when true, an
            // already active logger is rebuilt with these values.
            if (SaveLog)
                LogFileInstance.ActivateLogger();
        }

        private void CopyFrom(ILoggerOptions settings)
        {
            SaveLog = settings.SaveLog;
            LogFilename = settings.LogFilename;
            RotateLog = settings.RotateLog;
            DeleteOldLogs = settings.DeleteOldLogs;
            RotateLogDays = settings.RotateLogDays;
        }

        /// <summary>
        /// The caller's property name is passed on, so PropertyChanged names the option, not this
        /// method.
        /// </summary>
        private void SetOption<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string name = "")
        {
            // Checks equality here as well, since SetProperty gives no sign whether it changed
            // anything, and ConfigChanged must stay false for an unchanged value.
            if (Equals(field, value))
                return;

            SetProperty(ref field, value, name);
            ConfigChanged = true;
        }
    }
}
