using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using prirenix.Common.Annotations;

namespace prirenix.Common.AutomationFramework
{
    /// <summary>
    /// This interface describes the requirements for a simple Automation Flow process.  This interface is
    /// designed to provide a contract for a simple automation process with a source object and a
    /// product or result object.
    /// </summary>
    [PublicAPI]
    public interface IAutomationProcessor : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets or sets the given name of the process.
        /// </summary>
        [NotNull]
        string Name { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance should automatically run when the program is in
        /// auto-run mode.
        /// </summary>
        bool AutoRun { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to allow manual configuration.
        /// </summary>
        /// <value>
        /// <c>true</c> if allow manual configuration; otherwise, <c>false</c>.
        /// </value>
        [DefaultValue(true)]
        bool AllowManualConfiguration { get; set; }

        /// <summary>
        /// Gets the status of the processor.
        /// </summary>
        AutomationProcessor.AutomationStatuses Status { get; }

        /// <summary>
        /// Gets the status message of the processor.
        /// </summary>
        [NotNull]
        string StatusMessage { get; }

        /// <summary>
        /// Gets a value indicating whether the processor has been initialized.
        /// </summary>
        bool HasInitialized { get; }

        /// <summary>
        /// Gets a value indicating whether this processor has started to processing. This flag should remain
        /// <c>true</c> after the processor enters the Finished state.
        /// </summary>
        bool HasStartedProcessing { get; }

        /// <summary>
        /// Gets a value indicating whether the processor has finished running (i.e. is it not Pending, Running, or Paused.)
        /// </summary>
        bool HasFinished { get; }

        /// <summary>
        /// Gets the completion progress percentage for the current process or stage.
        /// </summary>
        int ProgressPercentage { get; }

        /// <summary>
        /// Gets or sets the options associated with the processor.
        /// </summary>
        IAutomationOptions Options { get; set; }

        /// <summary>
        /// Gets or sets the cancellation token.
        /// </summary>
        CancellationToken CancelToken { get; set; }

        /// <summary>
        /// Initializes the object for running.
        /// </summary>
        void StartInitializer();

        /// <summary>
        /// Runs the initializer asynchronously.
        /// </summary>
        /// <returns>The task of the process's completion status.</returns>
        Task<AutomationProcessor.AutomationStatuses> RunInitalizerAsync();

        /// <summary>
        /// Starts the processor's process.
        /// </summary>
        /// <returns>The completion status.</returns>
        /// <exception cref="InvalidOperationException">The processor has not been initialized.</exception>
        AutomationProcessor.AutomationStatuses StartProcessor();

        /// <summary>
        /// Runs the configured start logic (if any), then runs the <see cref="ProcessWork" /> call, and finally runs any end
        /// logic (if any). This typically is the only function that should be called from other classes.
        /// </summary>
        /// <returns>The task of the process's completion status.</returns>
        /// <exception cref="InvalidOperationException">The processor has not been initialized.</exception>
        Task<AutomationProcessor.AutomationStatuses> RunProcessorAsync();

        /// <summary>
        /// Occurs when the processor reports a progress change.
        /// </summary>
        event ProgressChangedEventHandler ProgressChanged;
    }
}
