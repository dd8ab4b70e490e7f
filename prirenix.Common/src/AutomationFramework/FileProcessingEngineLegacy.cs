/*
 * Runs a queue of child file processors in order as a single processor, passing each job's Result
 * on as the next job's Source and stopping at the first job that is still configuring, fails, is
 * canceled or ends in an unexpected state. CurrentJob tracks the job being run and is the only
 * child whose PropertyChanged events the engine subscribes to; when that job's Status changes
 * while the engine is configuring, the engine re-runs its own configuration step. Changes to the
 * queue reset CurrentJob to the first job, but only before processing starts, and once the engine
 * is processing or finished the queue's Allow flags are switched off. The engine's Options are
 * pushed down to every queued job whenever they change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using NLog;

using prirenix.Common.Utilities;

namespace prirenix.Common.AutomationFramework
{
    public abstract class FileProcessingEngineLegacy : FileProcessor
    {
        private static readonly Logger ClassLogger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Handlers are attached after JobQueue exists, so queue edits and the engine's own Options
        /// and Status changes are observed from construction on.
        /// </summary>
        protected FileProcessingEngineLegacy()
        {
            ClassLogger.Trace("{0} Entering AutomationEngine.cs Constructor (Status: {1}).", Name, Status);
            Name = AppInfo.AppName + " Automation Engine";

            ClassLogger.Debug("{0} Initializing JobQueue List.", Name);
            JobQueue = new BindingList<FileProcessor>();
            JobQueue.ListChanged += JobQueue_ListChanged;
            PropertyChanged += AutomationEngine_PropertyChanged;
            ClassLogger.Trace("{0} Exiting AutomationEngine.cs Constructor (Status: {1}).", Name, Status);
        }

        public BindingList<FileProcessor> JobQueue { get; protected set; }

        #region Current Job Property
        private IFileProcessor _currentJob;
        public IFileProcessor CurrentJob
        {
            get { return _currentJob; }
            // Moves the PropertyChanged subscription from the old job to the new one, so events
            // from the current job are the only child events that reach the engine.
            private set
            {
                if (_currentJob == value)
                    return;

                ClassLogger.Debug("{0} setting Current Job to: {1}", Name, value == null ? "null" : value.Name);

                // With an empty or missing queue the requested value is ignored: the old job is
                // unhooked and the field is cleared to null.
                if (JobQueue == null || JobQueue.Count == 0)
                {
                    if (_currentJob != null)
                    {
                        ClassLogger.Debug("{0} Unregistering old Current Job ({1}) event handler.", Name, _currentJob.Name);
                        _currentJob.PropertyChanged -= CurrentJob_PropertyChanged;
                    }
                    ProgressPercentage = BusyPercentage;
                    ClassLogger.Debug("{0} JobQueue is empty. Current Job set to null.", Name);
                    SetProperty(ref _currentJob, null);
                    return;
                }

                // With a non-empty queue the current job must be a real member; null or a job
                // outside the queue throws.
                if (value == null)
                    throw new ArgumentNullException("value", "Current Job cannot be set to null while there is a valid Processor in the Queue.");

                if (!JobQueue.Contains(value))
                    throw new ArgumentException(string.Format("Provided Job ({0}) is not in the Job Queue.", value.Name), "value");

                if (_currentJob != null)
                {
                    ClassLogger.Debug("{0} Unregistering old Current Job ({1}) event handler.", Name, _currentJob.Name);
                    _currentJob.PropertyChanged -= CurrentJob_PropertyChanged;
                }

                value.PropertyChanged += CurrentJob_PropertyChanged;
                ClassLogger.Debug("{0} registered new Current Job ({1}) event handler", Name, value.Name);

                SetProperty(ref _currentJob, value);
            }
        }
        #endregion

        /// <summary>
        /// Ready only if the base check passes and the queue has jobs; picks the first job when
        /// none is current, and stays not ready while that job is still Configuring.
        /// </summary>
        protected override bool ValidateProcessorReady()
        {
            if (!base.ValidateProcessorReady() || JobQueue.Count <= 0)
                return false;

            if (CurrentJob == null)
                CurrentJob = JobQueue[0];

            return CurrentJob.Status != AutomationStatuses.Configuring;
        }

        /// <summary>
        /// Jobs that have already finished are skipped, so a rerun resumes with the first
        /// unfinished job; the Where is evaluated lazily, so HasFinished is read as each job is
        /// reached.
        /// </summary>
        protected override async Task<AutomationProcessorResult<FileInfo>> ProcessFile(CancellationToken cancellationToken)
        {
            ClassLogger.Trace("{0} GetProcessorResult() reached.", Name);

            ProgressPercentage = BusyPercentage;
            // The chain starts from the engine's own Source; after each job ResultProduct is
            // replaced by that job's Result and becomes the next job's Source in LoadProcessor.
            var result = new AutomationProcessorResult<FileInfo>() { ResultProduct = Source };

            ProgressPercentage = CalculateProgressPercentage();

            foreach (var processor in JobQueue.Where(processor => !processor.HasFinished))
            {
                await LoadProcessor(processor, result.ResultProduct, cancellationToken);

                // A job still Configuring after its initializer cannot run, so the loop stops
                // there and the engine reports Configuring with the job's message.
                if (processor.Status == AutomationStatuses.Configuring)
                {
                    result.Status = processor.Status;
                    result.StatusMessage = processor.StatusMessage;
                    return result;
                }

                try
                {
                    result.Status = await processor.RunProcessorAsync();
                }
                catch (OperationCanceledException)
                {
                    // Cancellation is reported with the job's zero-based position in the queue and
                    // its name.
                    result.Status = AutomationStatuses.Canceled;
                    result.StatusMessage = string.Format("{0} Canceled at Job {1} ({2}).", Name, JobQueue.IndexOf(processor), processor.Name);
                    return result;
                }
                catch (Exception ex)
                {
                    // Any other exception ends the whole queue as Failed, and later jobs are not
                    // run.
                    result.Status = AutomationStatuses.Failed;
                    result.StatusMessage = string.Format("Error: {0}: {1}", ex.GetType(), ex.Message);

                    ClassLogger.Error("{0} Queue Failed: Job {1} ({2}) Generated error: {3}", Name, JobQueue.IndexOf(processor), processor.Name, ex.Message);
                    ClassLogger.Debug(ex);

                    return result;
                }

                result.StatusMessage = processor.StatusMessage;
                result.ResultProduct = processor.Result;
                ProgressPercentage = CalculateProgressPercentage();

                // Only Completed moves on to the next job; any status other than Completed, Failed
                // or Canceled is logged and turned into Failed.
                switch (result.Status)
                {
                    case AutomationStatuses.Completed:
                        // Processor finished, grab the next one
                        continue;
                    case AutomationStatuses.Failed:
                        return result;
                    case AutomationStatuses.Canceled:
                        return result;
                    default:
                        ClassLogger.Error("{0} Queue Failed: Job {1} ({2}) exited with an invalid state: {3}", Name, JobQueue.IndexOf(processor), processor.Name, processor.Status);
                        result.Status = AutomationStatuses.Failed;
                        return result;
                }
            }

            return result;
        }

        /// <summary>
        /// Counts one step for initialization, one per completed job and one for the engine itself
        /// completing. Example: 3 jobs give 5 steps; initialized with 2 jobs completed and the
        /// engine still processing gives 3 of 5, or 60; all jobs and the engine completed gives
        /// 100. Returns 0 before initialization or with an empty queue.
        /// </summary>
        protected override int CalculateProgressPercentage()
        {
            if (!HasInitialized || JobQueue == null || JobQueue.Count <= 0)
                return 0;

            var preProcessorProgressSteps = 1; // Processor gets initialized.
            var postProcessorProgressSteps = 1; // Processor is complete.
            const int progressStepsPer = 1; // Each Job will account for 1 progress step.

            var totalProgressSteps = JobQueue.Count + preProcessorProgressSteps + postProcessorProgressSteps;

            var completedProgressSteps = 0;

            if (HasInitialized)
                completedProgressSteps += preProcessorProgressSteps;

            completedProgressSteps += (JobQueue.Where(completedJobs => completedJobs.Status == AutomationStatuses.Completed).Count()) * progressStepsPer;

            if (Status == AutomationStatuses.Completed)
                completedProgressSteps += postProcessorProgressSteps;

            return (int)Math.Round((double)completedProgressSteps / totalProgressSteps * 100);
        }

        /// <summary>
        /// Hands the job the cancellation token and the previous product, makes it CurrentJob
        /// (which also subscribes to its events), then runs its initializer; ProcessFile checks the
        /// job's Status afterwards rather than this returned value.
        /// </summary>
        private async Task<AutomationStatuses> LoadProcessor(IFileProcessor processor, IAutomationProduct<FileInfo> source, CancellationToken cancellationToken)
        {
            processor.CancelToken = cancellationToken;
            processor.Source = source;

            CurrentJob = processor;

            return await processor.RunInitalizerAsync();
        }

        private void AutomationEngine_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Options":
                    // The parent class forces this to Copy On Set, so we don't need to do that for the children
                    foreach (var job in JobQueue)
                        job.Options = Options;
                    break;
                case "Status":
                    // Once processing starts or the engine has finished, the queue's AllowNew,
                    // AllowEdit and AllowRemove flags are all cleared.
                    if (HasFinished || Status == AutomationStatuses.Processing)
                        JobQueue.AllowNew = JobQueue.AllowEdit = JobQueue.AllowRemove = false;
                    break;
            }
        }

        /// <summary>
        /// Any add, remove, move or reset before processing puts CurrentJob back on the first job,
        /// or sets it to null when the queue is empty. ItemChanged is ignored, so a change reported
        /// for an item already in the queue does not move CurrentJob, and all changes are ignored
        /// during processing or after finishing.
        /// </summary>
        private void JobQueue_ListChanged(object sender, ListChangedEventArgs e)
        {
            ClassLogger.Debug("{0} JobQueue ListChanged Handler Reached.", Name);

            if ((HasFinished || Status == AutomationStatuses.Processing) || e.ListChangedType == ListChangedType.ItemChanged)
                return;

            if (JobQueue != null && JobQueue.Count > 0)
            {
                ClassLogger.Info("{0} Job Queue Changed. Resetting Current Job.", Name);

                // Always return to the beginning
                CurrentJob = JobQueue[0];
            }
            else
                CurrentJob = null;
        }

        /// <summary>
        /// The sender check drops events from any job that is no longer current. Because this
        /// handler is async void, exceptions from CheckCurrentJobReady are caught here; they are
        /// logged as fatal and halt the engine, with the exception type and message in
        /// StatusMessage.
        /// </summary>
        private async void CurrentJob_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender != CurrentJob)
                return;

            switch (e.PropertyName)
            {
                case "CurrentJob":
                    ClassLogger.Info("{0} activated new Job: {1}", Name, CurrentJob.Name);
                    ProgressPercentage = CalculateProgressPercentage();
                    break;

                case "Status":
                    try
                    {
                        await CheckCurrentJobReady();
                    }
                    catch (Exception ex)
                    {
                        ClassLogger.Fatal(ex);

                        StatusMessage = string.Format("Fatal Error: {0}: {1}", ex.GetType(), ex.Message);
                        Status = AutomationStatuses.Halted;
                    }
                    break;
            }
        }

        /// <summary>
        /// Acts only when the engine is still configuring, initialized and not finished, and the
        /// current job has reported Ready; the engine's Status then becomes the outcome of the base
        /// configuration step.
        /// </summary>
        private async Task CheckCurrentJobReady()
        {
            if (Status != AutomationStatuses.Configuring
                || CurrentJob.Status != AutomationStatuses.Ready
                || !HasInitialized || HasFinished)
            {
                return;
            }

            Status = await HandleProcessorConfiguration();
        }
    }
}
