using System;
using NLog;

namespace prirenix.Common.Logging
{
    /// <summary>
    /// Writes an application's messages through NLog, so every activated
    /// <see cref="SimpleLogTarget"/> (console, file) receives each line.
    /// </summary>
    public sealed class SimpleLogger
    {
        private static readonly Logger ClassLogger = LogManager.GetCurrentClassLogger();

        private static readonly SimpleLogger SingleInstance = new SimpleLogger();

        private SimpleLogger()
        {
        }

        /// <summary>
        /// Gets the one instance.
        /// </summary>
        public static SimpleLogger Instance
        {
            get { return SingleInstance; }
        }

        public void Info(string message)
        {
            ClassLogger.Info(message);
        }

        public void Warn(string message)
        {
            ClassLogger.Warn(message);
        }

        public void Error(string message)
        {
            ClassLogger.Error(message);
        }

        public void Fatal(string message)
        {
            ClassLogger.Fatal(message);
        }

        public void Fatal(Exception exception)
        {
            ClassLogger.Fatal(exception);
        }

        /// <summary>
        /// Writes an empty line.
        /// </summary>
        public void BlankLine()
        {
            ClassLogger.Info(string.Empty);
        }

        /// <summary>
        /// Writes a line of dashes.
        /// </summary>
        public void HorizontalRule()
        {
            ClassLogger.Info(new string('-', 79));
        }

        /// <summary>
        /// Writes the application's name and version between two rules.
        /// </summary>
        public void HelloMessage(string appNameText)
        {
            HorizontalRule();
            ClassLogger.Info(appNameText);
            HorizontalRule();
        }
    }
}
