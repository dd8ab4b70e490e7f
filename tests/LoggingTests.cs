/*
 * Checks LoggerOptions in two ways. Defaults must apply until settings are saved to
 * LoggerOptions.xml in the working directory, and the saved values must then load back.
 * SetupFileLogger must add a file target only when SaveLog is set. Each test deletes the settings
 * file at its start and end, and log files go to a fresh temporary folder.
 */
using System;
using System.IO;
using NLog;
using prirenix.Common.LegacyOptions;
using prirenix.Common.Logging;
using prirenix.Common.Utilities;
using Xunit;

namespace prirenix.Tests
{
    public class LoggingTests : IDisposable
    {
        /// <summary>
        /// All tests share this one settings path, so a file left by an earlier run would replace
        /// the defaults; this is why it is deleted in both places.
        /// </summary>
        private readonly string _settingsFile = Path.Combine(new WorkingDirectory().Info.FullName, "LoggerOptions.xml");

        private readonly DirectoryInfo _logDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));

        public LoggingTests()
        {
            File.Delete(_settingsFile);
        }

        public void Dispose()
        {
            File.Delete(_settingsFile);
            _logDirectory.Delete(true);
        }

        [Fact]
        public void DefaultsApplyUntilSettingsAreSavedThenTheSavedValuesLoadBack()
        {
            var defaults = new LoggerOptions { SaveLog = true, RotateLog = true, DeleteOldLogs = true, RotateLogDays = 3 };
            var first = new LoggerOptions();
            // With no saved file, the values passed to LoadSettings are the ones used.
            first.LoadSettings(defaults);
            Assert.True(first.SaveLog && first.RotateLog && first.DeleteOldLogs);
            Assert.Equal(3u, first.RotateLogDays);

            first.LogFilename = "saved.log";
            first.RotateLog = false;
            // Saves the changed filename and RotateLog. The new instance must read those back,
            // while the untouched values still match the defaults.
            first.SaveSettings();

            var loaded = new LoggerOptions();
            loaded.LoadSettings(defaults);
            Assert.Equal("saved.log", loaded.LogFilename);
            Assert.False(loaded.RotateLog);
            Assert.True(loaded.SaveLog);
            Assert.Equal(3u, loaded.RotateLogDays);
        }

        [Fact]
        public void SetupFileLoggerWithSaveLogWritesSimpleLoggerLinesToTheLogFile()
        {
            var options = new LoggerOptions { SaveLog = true, LogFilename = "test.log" };
            // The log directory is set before SetupFileLogger, so the file lands in the temporary
            // folder.
            options.LogFileInstance.LogDirectory = _logDirectory;
            try
            {
                options.SetupFileLogger();
                SimpleLogger.Instance.Info("a line for the file");
                // Flushes NLog so the written line is in the file before the file is read.
                LogManager.Flush();
            }
            finally
            {
                // Deactivated in finally, so the file target does not outlive the test.
                options.LogFileInstance.DeactivateLogger();
            }

            Assert.Contains("a line for the file", File.ReadAllText(Path.Combine(_logDirectory.FullName, "test.log")));
            Assert.False(options.LogFileInstance.Activated);
        }

        [Fact]
        public void SetupFileLoggerWithoutSaveLogCreatesNoFile()
        {
            var options = new LoggerOptions { SaveLog = false, LogFilename = "test.log" };
            options.LogFileInstance.LogDirectory = _logDirectory;

            options.SetupFileLogger();
            SimpleLogger.Instance.Info("a line for no file");
            LogManager.Flush();

            Assert.False(options.LogFileInstance.Activated);
            Assert.False(File.Exists(Path.Combine(_logDirectory.FullName, "test.log")));
        }
    }
}
