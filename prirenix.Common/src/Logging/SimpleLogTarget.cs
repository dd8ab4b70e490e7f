using System.Linq;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace prirenix.Common.Logging
{
    /// <summary>
    /// An NLog target that receives the lines of every logger once activated.
    /// </summary>
    public abstract class SimpleLogTarget : ISimpleLogTarget
    {
        private static readonly object ConfigurationLock = new object();

        private Target _target;

        public bool Activated { get; private set; }

        /// <summary>
        /// Creates the NLog target that this logger writes through.
        /// </summary>
        protected abstract Target CreateTarget();

        public void ActivateLogger()
        {
            ActivateLogger(LogLevel.Info);
        }

        /// <summary>
        /// Adds this logger's target for all loggers from <paramref name="minLevel"/> up. An active
        /// logger is deactivated first, so the target takes the current settings.
        /// </summary>
        public void ActivateLogger(LogLevel minLevel)
        {
            lock (ConfigurationLock)
            {
                if (Activated)
                    DeactivateLogger();

                _target = CreateTarget();
                _target.Name = GetType().Name + "_" + GetHashCode();
                var configuration = LogManager.Configuration ?? new LoggingConfiguration();
                configuration.AddTarget(_target);
                configuration.AddRule(minLevel, LogLevel.Fatal, _target, "*");
                LogManager.Configuration = configuration;
                Activated = true;
            }
        }

        public void DeactivateLogger()
        {
            lock (ConfigurationLock)
            {
                if (!Activated)
                    return;

                var configuration = LogManager.Configuration;
                configuration.LoggingRules.Remove(configuration.LoggingRules.First(rule => rule.Targets.Contains(_target)));
                configuration.RemoveTarget(_target.Name);
                LogManager.Configuration = configuration;
                _target = null;
                Activated = false;
            }
        }
    }
}
