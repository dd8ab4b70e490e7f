using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using NLog;

namespace prirenix.Common.AutomationFramework.Examples
{
    /// <summary>
    /// Sample engine that runs two demo processors over one file and only simulates cleanup, with
    /// fixed delays, on failure, cancellation and success.
    /// </summary>
    public class DemoFileProcessingEngine : FileProcessingEngine
    {
        // Class Logger
        private static readonly Logger ClassLogger = LogManager.GetCurrentClassLogger();

        /// <summary>
        ///     Initializes a new instance of the <see cref="DemoFileProcessingEngine" /> class.
        /// </summary>
        public DemoFileProcessingEngine()
        {
            // Class Logger
            ClassLogger.Trace("{0} Entering DemoEngine Constructor (Status: {1}).", Name, Status);
            // Setting Initial properties
            RequireJobQueueChildrenReady = false;
            // Child job queue items need not be ready before this engine runs, because the flag is
            // cleared before construction ends.
            ClassLogger.Trace("{0} Exiting DemoEngine Constructor (Status: {1}).", Name, Status);
        }

        /// <summary>
        ///     Handles the engines processor failure asynchronously.
        /// </summary>
        /// <returns></returns>
        protected override async Task<AutomationStatuses> HandleProcessorFailure()
        {
            // Class Logger
            ClassLogger.Error("{0} HandleProcessorFailure reached.", Name);
            // Reset Progress
            ProgressPercentage = BusyPercentage;

            // Simulate Deletion
            ClassLogger.Info("Fake Cleaning up for 2 seconds...");
            // Progress stays at -1 while the simulated cleanup runs and is recalculated
            // afterwards, so -1 marks the cleanup period rather than a valid percentage.
            await Task.Delay(2000);

            // Reset Progress
            ProgressPercentage = CalculateProgressPercentage();
            // Class Logger
            ClassLogger.Info("{0} Failure Cleanup complete.", Name);

            // Return Failed Status
            return AutomationStatuses.Failed;
        }

        /// <summary>
        ///     Handles the processor cancellation asynchronously.
        /// </summary>
        /// <returns></returns>
        protected override async Task<AutomationStatuses> HandleProcessorCancellation()
        {
            // Class Logger
            ClassLogger.Warn("{0} HandleProcessorCancellation() reached.", Name);
            // Reset Progress
            ProgressPercentage = BusyPercentage;

            // Simulate Deletion
            ClassLogger.Info("{0} Fake Cleaning up for 4 seconds...", Name);
            // Cancellation cleanup waits 4 seconds, twice as long as failure or success, and the
            // handler still returns Canceled once the delay is over.
            await Task.Delay(4000);

            // Reset Progress
            ProgressPercentage = CalculateProgressPercentage();
            // Class Logger
            ClassLogger.Info("{0} Cancel Cleanup complete.", Name);

            // Return Canceled Status
            return AutomationStatuses.Canceled;
        }

        /// <summary>
        ///     Handles the processor completion asynchronously.
        /// </summary>
        /// <returns></returns>
        protected override async Task<AutomationStatuses> HandleProcessorCompletion()
        {
            // Class Logger
            ClassLogger.Debug("{0} HandleProcessorCompletion() reached.", Name);
            // Reset Progress
            ProgressPercentage = BusyPercentage;

            // Simulate Deletion
            ClassLogger.Info("Fake Cleaning up for 2 seconds...");
            // Success still passes through a cleanup phase, and Completed is returned only after
            // the 2 second delay and the progress recalculation.
            await Task.Delay(2000);

            // Reset Progress
            ProgressPercentage = CalculateProgressPercentage();
            // Class Logger
            ClassLogger.Info("{0} Success Cleanup complete.", Name);

            // Return Completed Status
            return AutomationStatuses.Completed;
        }

        /// <summary>
        ///     Gets the engines automation processor list asynchronously.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns></returns>
        protected override async Task<BindingList<AutomationProcessor<IAutomationProduct<FileInfo>>>> GetProcessorList(IAutomationProduct<FileInfo> source)
        {
            // Return the List of AutomationProcessor Items
            var processorList = new BindingList<AutomationProcessor<IAutomationProduct<FileInfo>>>
            {
                // Note that the same Options are used for EVERY DemoFileProcessor here, but you may have different Options for each as needed!
                new DemoFileProcessor {Name = "DemoProcessor1", ConfigurationProperty = true, Options = Options},
                new DemoFileProcessor {Name = "DemoProcessor2", ConfigurationProperty = false, Options = Options}
            };

            // First processor gets the file as source product
            processorList[0].Source = source;

            // Return ProcessorList
            return await Task.FromResult(processorList);
        }
    }
}
