namespace MCnet.COM
{
    using System;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Timers;

    using global::NLog;

    using prirenix.Common.Utilities;

    using MediaCenter;

    /// <summary>
    /// Holds the single process-wide automation object. Every caller shares it and the lock that
    /// creates it.
    /// </summary>
    internal static class MCComConnector
    {
        private static IMJAutomation _instance;

        /// <summary>
        /// The logger for this class.
        /// </summary>
        private static readonly Logger ClassLogger = LogManager.GetCurrentClassLogger();

        private static readonly object InstanceLock = new object();

        private static readonly System.Timers.Timer ConnectionTimer = new System.Timers.Timer();

        /// <summary>
        /// Milliseconds. The default of 120000 is two minutes. A value of 0 turns the timeout timer
        /// off.
        /// </summary>
        private static int _connectionTimeout = 120000;

        /// <summary>
        /// Gets the automation object for MC.  This can be null if an instance of MC is not open.
        /// </summary>
        public static IMJAutomation Instance
        {
            get
            {
                // Fast path without the lock once an instance exists. The null check is repeated
                // under the lock so only one thread calls GetMC.
                if (_instance != null)
                {
                    return _instance;
                }

                // ReSharper disable once InconsistentlySynchronizedField
                lock (InstanceLock)
                {
                    if (_instance == null)
                    {
                        _instance = GetMC();
                    }

                    return _instance;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the instance exists.
        /// </summary>
        public static bool InstanceExists => _instance != null;

        /// <summary>
        /// Gets a value indicating whether MC was launched.
        /// </summary>
        public static bool LaunchedMC { get; private set; }

        /// <summary>
        /// Gets or sets the connection timeout.
        /// </summary>
        /// <value>
        /// The connection timeout.
        /// </value>
        /// <exception cref="System.ArgumentOutOfRangeException">The ConnectionTimeout cannot be a negative value.</exception>
        [DefaultValue(120000)]
        public static int ConnectionTimeout
        {
            get => _connectionTimeout;
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(value), "The ConnectionTimeout cannot be a negative value.");
                }

                _connectionTimeout = value;
            }
        }

        /// <summary>
        /// Connects the presumably expensive way.
        /// </summary>
        /// <returns><c>True</c> if successful, otherwise <c>False</c>.</returns>
        public static bool Connect()
        {
            // When no instance is cached, reading Instance makes a full attach or launch attempt.
            return InstanceExists || Instance != null;
        }

        /// <summary>
        /// Gets the MC.
        /// </summary>
        /// <returns>A valid <see cref="MediaCenter"/> instance.</returns>
        private static IMJAutomation GetMC()
        {
            // The timer starts before the attach or launch so that a hung MC start is bounded by
            // ConnectionTimeout.
            RunConnectionTimer();

            MCAutomation mediaCenter;

            try
            {
                mediaCenter = GetRunningMC();
            }
            catch (Exception ex)
            {
                // Only "not running" leads to a launch, which the timer still bounds. A bad COM
                // registration becomes InvalidOperationException, and any other error propagates
                // unchanged; both stop the timer first.
                switch (ex.HResult)
                {
                    case -2147221021: /* MK_E_UNAVAILABLE  No instance of MC is open, fall through to launch MC from a fresh state. */
                        ClassLogger.Info("No running instance of MC found.");
                        mediaCenter = LaunchMC();
                        break;
                    case -2147221005: /* CO_E_CLASSSTRING  Indicates that someone's broken the registry. */
                        ConnectionTimer.Enabled = false;
                        throw new InvalidOperationException("MC isn't registered properly in COM.  Reinstall the current version of Media Center.", ex);
                    default:
                        ConnectionTimer.Enabled = false;
                        throw;
                }
            }

            return mediaCenter;
        }

        /// <summary>
        /// Runs the connection timer if <see cref="ConnectionTimeout"/> does not equal zero.
        /// </summary>
        private static void RunConnectionTimer()
        {
            if (ConnectionTimeout == 0)
            {
                return;
            }

            ConnectionTimer.Elapsed -= ThrowConnectionTimedOut;
            ConnectionTimer.Elapsed += ThrowConnectionTimedOut;
            ConnectionTimer.AutoReset = false;
            // Fires once after ConnectionTimeout milliseconds, because AutoReset is false.
            ConnectionTimer.Interval = ConnectionTimeout;
            ConnectionTimer.Enabled = true;
        }

        /// <summary>
        /// Gets the running MC.
        /// </summary>
        /// <returns>A valid <see cref="IMJAutomation"/> instance or null.</returns>
        private static MCAutomation GetRunningMC()
        {
            ClassLogger.Info("Attempting to connect to running instance of MC.");
            // Attaches to an already running instance registered under this ProgID. It throws if
            // none is open.
            var instance = (MCAutomation)Marshal.GetActiveObject("MediaJukebox Application");

            if (!ValidateInstance(instance))
            {
                return null;
            }

            // The timer is stopped only after validation succeeds. A failed validation stops it
            // inside ValidateInstance.
            ConnectionTimer.Enabled = false;
            ClassLogger.Info("Successfully connected to Media Center.");
            return instance;
        }

        /// <summary>
        /// Launches the MC.
        /// </summary>
        /// <returns>A valid <see cref="IMJAutomation"/> instance or null.</returns>
        private static MCAutomation LaunchMC()
        {
            ClassLogger.Info("Launching Media Center...");
            try
            {
                var instance = (MCAutomation)Activator.CreateInstance(Type.GetTypeFromProgID("MediaJukebox Application"));

                if (!ValidateInstance(instance))
                {
                    return null;
                }

                ConnectionTimer.Enabled = false;
                ClassLogger.Info("Successfully launched Media Center.");
                // Set only when this process started MC, not when it attached to a running
                // instance.
                LaunchedMC = true;
                return instance;
            }
            catch (Exception ex)
            {
                // The timer is stopped before rethrowing so that it cannot fire after the launch
                // has already failed.
                ConnectionTimer.Enabled = false;
                ClassLogger.Fatal("Launching MC Failed: {0}", ex.Message);
                ClassLogger.Fatal(ex);
                throw;
            }
        }

        /// <summary>
        /// Validates the instance of MC to ensure it supports the required Interface version .
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <returns><c>True</c> if valid, otherwise <c>False</c>.</returns>
        private static bool ValidateInstance(MCAutomation instance)
        {
            // Automation interface version 2 or higher is required. Older instances are rejected
            // rather than returned.
            if (instance.IVersion >= 2)
            {
                return true;
            }

            // Clears any cached instance and stops the timer before throwing, so a later call
            // starts from scratch.
            _instance = null;
            ConnectionTimer.Enabled = false;

            throw new InvalidOperationException(
                $"MC instance doesn't support the required Automation Interface (Required: 2, Received: {instance.IVersion})");
        }

        /// <summary>
        /// Throws the connection timed out.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="e">The ElapsedEventArgs.</param>
        /// <exception cref="System.InvalidOperationException">Thrown when MC connection timed-out.</exception>
        private static void ThrowConnectionTimedOut(object source, ElapsedEventArgs e)
        {
            // Raises only if no instance was obtained by the time the timer fires.
            if (_instance == null)
            {
                throw new InvalidOperationException($"MC failed to load within timeout: {TimeSpanUtil.ConvertMillisecondsToSeconds(ConnectionTimeout)} seconds.");
            }
        }
    }
}
