/*
 * Runs a demo engine over file-based automation products, allowing at most three processors at
 * once. A new DemoFileProcessor is created for each source item. Each of the three outcome
 * handlers (failure, cancellation, completion) works the same way. It logs, sets progress to the
 * busy value, waits a fixed time to stand in for cleanup, then recomputes progress. It returns the
 * status that matches its outcome.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using NLog;

namespace prirenix.Common.AutomationFramework.Examples {
    public class DemoProductListEngine : ProductListEngine<IAutomationProduct<FileInfo>> {
        private static readonly Logger ClassLogger = LogManager.GetCurrentClassLogger();

        public DemoProductListEngine() {
            // Every instance starts with a concurrency limit of three, set before any processing.
            ProcessorConcurrencyLimit = 3;
        }

        protected override async Task<AutomationProcessor.AutomationStatuses> HandleProcessorFailure() {
            ClassLogger.Error($"{Name} HandleProcessorFailure reached.");
            // Progress holds the busy value during the delay, so the cleanup shows as still
            // running until the recalculation afterwards.
            ProgressPercentage = BusyPercentage;
            ClassLogger.Info("Fake Cleaning up for 2 seconds...");
            await Task.Delay(2000);
            ProgressPercentage = CalculateProgressPercentage();
            ClassLogger.Info($"{Name} Failure Cleanup complete.");
            return AutomationProcessor.AutomationStatuses.Failed;
        }

        protected override async Task<AutomationProcessor.AutomationStatuses> HandleProcessorCancellation() {
            ClassLogger.Warn($"{Name} HandleProcessorCancellation() reached.");
            ProgressPercentage = BusyPercentage;
            ClassLogger.Info($"{Name} Fake Cleaning up for 4 seconds...");
            // Cancellation cleanup waits four seconds, twice as long as the failure and completion
            // handlers.
            await Task.Delay(4000);
            ProgressPercentage = CalculateProgressPercentage();
            ClassLogger.Info($"{Name} Cancel Cleanup complete.");
            return AutomationProcessor.AutomationStatuses.Canceled;
        }

        protected override async Task<AutomationProcessor.AutomationStatuses> HandleProcessorCompletion() {
            ClassLogger.Debug($"{Name} HandleProcessorCompletion() reached.");
            ProgressPercentage = BusyPercentage;
            ClassLogger.Info("Fake Cleaning up for 2 seconds...");
            await Task.Delay(2000);
            ProgressPercentage = CalculateProgressPercentage();
            ClassLogger.Info($"{Name} Success Cleanup complete.");
            return AutomationProcessor.AutomationStatuses.Completed;
        }

        protected override AutomationProcessor<IAutomationProduct<FileInfo>> GetJobProcessor(IAutomationProduct<FileInfo> source) {
            // A new processor is built for each source, with its configuration flag switched on.
            return new DemoFileProcessor
                   {
                       ConfigurationProperty = true,
                       Source = source
                   };
        }
    }
}
