/*
 * A demonstration file processor that fakes each stage of a run with timed delays and log
 * messages. Before it will run, either its own ConfigurationProperty or the BoolOption of its
 * option set must be true. That option set is stored in the shared Options collection under the
 * processor's Name and is created the first time it is read. ProcessFile hands the source back as
 * the result and advances progress in steps of 10, one step every two seconds; if the token is
 * cancelled during a wait, it returns a Canceled result instead. The completion, failure and
 * cancellation handlers each fake a cleanup pause and then return the matching status.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using prirenix.Common.Annotations;
using prirenix.Common.Options;
using NLog;

namespace prirenix.Common.AutomationFramework
{
    public class DemoFileProcessor : FileProcessor
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();


        #region ConfigurationProperty

        private bool _configurationProperty;
        public bool ConfigurationProperty
        {
            get { return _configurationProperty; }
            set { SetProperty(ref _configurationProperty, value); }
        }

        #endregion //ConfigurationProperty

        #region DemoFileProcessorOptions

        /// <summary>
        /// Every read goes through GetCustomOptions, so the first read can add an entry to Options,
        /// and a read throws if a set of another type already uses this Name.
        /// </summary>
        public DemoFileProcessorOptions DemoFileProcessorOptions
        {
            get { return GetCustomOptions(); }
        }

        #endregion //DemoFileProcessorOptions

        /// <summary>
        /// Both readiness switches start off, so ValidateProcessorReady fails until
        /// ConfigurationProperty or the option set's BoolOption is set to true.
        /// </summary>
        public DemoFileProcessor()
        {
            SourceInitializes = false;
            ConfigurationProperty = false;
        }

        /// <summary>
        /// Looks up an option set by the processor's Name and returns it if it is a
        /// DemoFileProcessorOptions, or throws if the type differs. When nothing is found, it
        /// creates a new set named after the processor and adds it to Options.
        /// </summary>
        private DemoFileProcessorOptions GetCustomOptions()
        {
            OptionSet currentOptions;
            DemoFileProcessorOptions customOptions;

            if (Options.TryGetValue(Name, out currentOptions))
            {
                customOptions = currentOptions as DemoFileProcessorOptions;
                if (customOptions != null)
                    return customOptions;
                throw new InvalidOperationException(string.Format("{0} Options contains existing Option Set, but of the wrong type (Expected: DemoFileProcessorOptions, Found: {1}).", Name, currentOptions.GetType()));
            }

            customOptions = new DemoFileProcessorOptions {Name = Name};
            Options.Add(customOptions);

            return customOptions;
        }

        /// <summary>
        /// Shows the busy value during a two-second fake cleanup, then resets progress to 0 and
        /// reports Failed.
        /// </summary>
        protected override async Task<AutomationStatuses> HandleProcessorFailure()
        {
            _logger.Error("{0} HandleProcessorFailure reached.", Name);
            ProgressPercentage = BusyPercentage;
            StatusMessage = "Failure reason: blah blah blah.";
            _logger.Info("Fake Cleaning up for 2 seconds...");
            await Task.Delay(2000);
            ProgressPercentage = 0;
            _logger.Info("{0} Failure Cleanup complete.", Name);
            return AutomationStatuses.Failed;
        }

        protected override async Task<AutomationStatuses> HandleProcessorCancellation()
        {
            _logger.Warn("{0} HandleProcessorCancellation() reached.", Name);
            ProgressPercentage = BusyPercentage;
            _logger.Info("{0} Fake Cleaning up for 2 seconds...", Name);
            await Task.Delay(2000);
            ProgressPercentage = 0;
            _logger.Info("{0} Cancel Cleanup complete.", Name);
            return AutomationStatuses.Canceled;
        }

        /// <summary>
        /// Progress stays at the busy value through the four-second wait; the final result is
        /// whatever the base Initialize returns.
        /// </summary>
        protected override async Task<bool> Initialize()
        {
            _logger.Debug("{0} Initialize() reached.", Name);
            ProgressPercentage = BusyPercentage;
            _logger.Info("Fake Initializing for 4 seconds...");
            await Task.Delay(4000);
            return await base.Initialize();
        }

        protected override async Task<AutomationStatuses> HandleProcessorCompletion()
        {
            _logger.Debug("{0} HandleProcessorCompletion() reached.", Name);
            ProgressPercentage = BusyPercentage;
            // If Result and Source are the same object, the run counts as failed; it returns
            // before the cleanup delay and leaves progress at the busy value.
            if (ReferenceEquals(Result, Source))
            {
                _logger.Error("They're the same object now.");
                return AutomationStatuses.Failed;
            }
            _logger.Info("Fake Cleaning up for 2 seconds...");
            await Task.Delay(2000);
            ProgressPercentage = 100;
            _logger.Info("{0} Success Cleanup complete.", Name);
            return AutomationStatuses.Completed;
        }

        /// <summary>
        /// Only checks the base readiness rules when one of the two switches is on; otherwise it
        /// explains why in StatusMessage.
        /// </summary>
        protected override bool ValidateProcessorReady()
        {
            if (ConfigurationProperty || DemoFileProcessorOptions.BoolOption)
                return base.ValidateProcessorReady();
            StatusMessage = string.Format("{0}.ConfigurationProperty or this Processor's BoolOption must be True to continue.", Name);
            return false;
        }

        protected override async Task<AutomationProcessorResult<FileInfo>> ProcessFile(CancellationToken cancellationToken)
        {
            _logger.Debug("{0} GetProcessorResult() reached.", Name);
            ProgressPercentage = BusyPercentage;
            _logger.Info("{0} Checking Source:", Name);
            _logger.Info("  File: {0}", Source.Product.FullName);
            _logger.Info("  CreatorProcessor.Name: {0}", Source.CreatorProcessor.Name);
            _logger.Info("{0} Creating Result:", Name);
            // ResultProduct is the Source object itself, so both log lines below print the same
            // file and creator.
            var producedResult = new AutomationProcessorResult<FileInfo>
            {
                ResultProduct = Source,
                Status = AutomationStatuses.Completed,
                StatusMessage = "It worked!"
            };
            _logger.Info("  File: {0}", producedResult.ResultProduct.Product.FullName);
            _logger.Info("  CreatorProcessor.Name: {0}", producedResult.ResultProduct.CreatorProcessor.Name);
            _logger.Info("Fake Running for 20 seconds...");
            ProgressPercentage = 1;
            // Ten waits of 2000 ms; progress moves through 1, 10, 20, up to 100, and only changes
            // after a wait finishes, so a cancel mid-wait leaves the last value.
            for (var timer = 0; timer < 100;)
                try
                {
                    await Task.Delay(2000, cancellationToken);
                    timer += 10;
                    ProgressPercentage = timer;
                }
                catch (TaskCanceledException)
                {
                    _logger.Warn("Cancel Exception Handled");
                    producedResult.Status = AutomationStatuses.Canceled;
                    producedResult.StatusMessage = "Operation canceled.";
                    return producedResult;
                }
            _logger.Info("{0} RunProcessor Finished.", Name);

            return producedResult;
        }
    }
}
