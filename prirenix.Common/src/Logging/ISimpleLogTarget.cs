using prirenix.Common.Annotations;
using NLog;

namespace prirenix.Common.Logging
{
    /// <summary>
    /// Represents a simple interface to a logger.
    /// </summary>
    [PublicAPI]
    public interface ISimpleLogTarget
    {
        /// <summary>
        /// Gets a value indicating whether the logging mechanism has been activated.  This usually means
        /// the logger has saved configuration settings.
        /// </summary>
        [UsedImplicitly]
        bool Activated { get; }

        /// <summary>
        /// Activates this logger and begins logging.
        /// </summary>
        [UsedImplicitly]
        void ActivateLogger();

        /// <summary>
        /// Activates this logger and begins logging.
        /// </summary>
        /// <param name="minLevel">The minimum log level to capture, other levels are ignored.</param>
        [UsedImplicitly]
        void ActivateLogger(LogLevel minLevel);

        /// <summary>
        /// Deactivates and stops logging.
        /// Discards all log messages that this logger is carrying
        /// </summary>
        [UsedImplicitly]
        void DeactivateLogger();
    }
}
