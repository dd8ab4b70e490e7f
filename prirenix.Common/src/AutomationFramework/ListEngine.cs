#region NLog Initialization

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using prirenix.Common.Annotations;
using prirenix.Common.Utilities;
using NLog;

#endregion

namespace prirenix.Common.AutomationFramework
{
    /// <summary>
    /// An IAutomationEngine that manages a collection of jobs and a queue of jobs to do.
    /// </summary>
    public abstract class ListEngine<TProduct> : AutomationProcessor<TProduct>
        where TProduct : class, IAutomationProduct<object>
    {
        static readonly Logger ClassLogger = LogManager.GetCurrentClassLogger();

        CancellationTokenSource _listBuildingCTS = new CancellationTokenSource();
        TaskCompletionSource<bool> _listBuildingCompleted = new TaskCompletionSource<bool>();

        protected ListEngine()
        {
            PropertyChanged += AutomationEngine_PropertyChanged;
        }

        /// <summary>
        /// Returns the jobs currently held by the engine.
        /// </summary>
        protected abstract IEnumerable<AutomationProcessor> Jobs();

        /// <summary>
        /// Creates the jobs for the current Source.
        /// </summary>
        /// <param name="cancelToken"></param>
        protected abstract Task CreateJobs(CancellationToken cancelToken);

        protected bool JobQueueIsBuilding { get; private set; }
        protected bool JobQueueIsLocked { get { return HasStartedProcessing || HasFinished; } }
        /// <summary>
        /// If TRUE, InitializeAllJobs() will be called after BuildJobQueue() has finished, so that
        /// every job has passed initialization before processing begins.
        /// </summary>
        protected bool PreInitializeChildJobs { get; set; }
        /// <summary>
        /// If TRUE, every job in the queue that has not started or finished must be Ready
        /// for the processor to be considered ready.
        /// </summary>
        protected bool RequireJobQueueChildrenReady { get; set; }

        /// <summary>
        /// Handles property changes on the automation processor instance during initialization or processing. 
        /// Fires asynchronously to use async-await constructs for performing actions while fielding further events.
        /// Each automation processor is expected to watch for and evaluate changes to just the properties it cares about.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        async void AutomationEngine_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Events raised by other senders, and every change once the engine is Halted, are
            // ignored, so a halted engine does not rebuild or re-initialize.
            if (sender != this || Status == AutomationStatuses.Halted) return;

            // This handler is async void, so an exception that escapes it cannot be caught by the
            // caller; it is logged and turned into a Halted status instead.
            try
            {
                await HandlePropertyChangedAsync(e);
            }
            catch (Exception ex)
            {
                ClassLogger.Fatal(ex);
                StatusMessage = string.Format("Fatal Error: {0}: {1}", ex.GetType(), ex.Message);
                Status = AutomationStatuses.Halted;
            }
        }

        /// <summary>
        /// Reacts to a changed property once the engine has been initialized: a new Source rebuilds the job queue,
        /// a new CancelToken re-initializes the jobs, and new Options are passed down to every job.
        /// </summary>
        /// <param name="e"></param>
        protected virtual async Task HandlePropertyChangedAsync(PropertyChangedEventArgs e)
        {
            // Property changes made while the engine is still setting up do not trigger a rebuild;
            // Initialize builds the queue itself.
            if (!HasInitialized)  //do not do these things until a full initialization has taken place.
                return;

            switch (e.PropertyName)
            {
                case "Source":
                    try
                    {
                        await BuildJobQueue();
                    }
                    catch (Exception ex)
                    {
                        ClassLogger.Fatal("{0} ListProcessor.InitJobQueue() returned an unexpected error: {1}: {2}.", Name, ex.GetType(), ex.Message);
                        ClassLogger.Debug(ex);
                        StatusMessage = string.Format("Fatal Error building the Job Queue: {0}", ex.Message);
                        Status = AutomationStatuses.Halted;
                    }
                    break;
                case "CancelToken":
                    // InitializeAllJobs throws on an empty job list, and that exception ends up in
                    // the Halted handling of the event above.
                    await InitializeAllJobs(Jobs());
                    break;
                case "Options":
                    // Jobs being built at this moment are skipped; they are not given the new
                    // Options here.
                    if (JobQueueIsBuilding)
                        break;
                    foreach (var job in Jobs()) job.Options = Options;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Returns the progress as a percentage of initialization, completed jobs and overall completion.
        /// </summary>
        /// <returns></returns>
        protected override int CalculateProgressPercentage()
        {
            // An empty or null job list reports 0 instead of counting steps for jobs that do not
            // exist.
            if (!HasInitialized || ListUtilities.IsNullOrEmpty(Jobs()))
                return 0;

            var jobs = Jobs().ToList();
            // One step for initialization, one per job and one for the engine finishing. With 4
            // jobs, 2 of them completed, after initialization: 3 of 6 steps, which gives 50.
            var totalSteps = jobs.Count + 2;
            var completedSteps = 0;

            if (HasInitialized)
                completedSteps++;

            completedSteps += jobs.Count(completedJobs => completedJobs.Status == AutomationStatuses.Completed);

            if (Status == AutomationStatuses.Completed)
                completedSteps++;

            // Math.Round uses banker's rounding by default, so an exact half goes to the even
            // value: 1 of 8 steps is 12.5 and gives 12.
            return (int)Math.Round((double)completedSteps / totalSteps * 100d);
        }

        /// <summary>
        /// Builds the job queue, then runs the base initialization.
        /// </summary>
        /// <returns></returns>
        protected override async Task<bool> Initialize()
        {
            ClassLogger.Trace("{0} AutomationEngine.Initialize() reached.", Name);

            try
            {
                await BuildJobQueue();
            }
            catch (Exception ex)
            {
                ClassLogger.Fatal("{0} ListProcessor.BuildJobQueue() returned an error: {1}: {2}.", Name, ex.GetType(), ex.Message);
                ClassLogger.Debug(ex);
                return false;
            }

            // The base initialization runs only when building the queue did not throw; a build
            // that returns false still goes on to it.
            return await base.Initialize();
        }

        /// <summary>
        /// Returns whether the processor is ready, which requires a built, non-empty job queue.
        /// </summary>
        /// <returns></returns>
        protected override bool ValidateProcessorReady()
        {
            if (!base.ValidateProcessorReady())
                return false;

            if (ListUtilities.IsNullOrEmpty(Jobs()))
                return false;

            if (JobQueueIsBuilding)
                return false;

            if (RequireJobQueueChildrenReady && !ValidateJobQueueChildrenReady())
                return false;

            return true;
        }

        /// <summary>
        /// Returns whether the queue contains only jobs that are in a Ready status.
        /// </summary>
        /// <returns></returns>
        bool ValidateJobQueueChildrenReady()
        {
            // Jobs that have already started or finished count as acceptable whatever their
            // status; only idle jobs must be Ready.
            var badJobs = Jobs()
                .Where(job => job.Status != AutomationStatuses.Ready
                              && !job.HasStartedProcessing
                              && !job.HasFinished).ToList();

            if (badJobs.Count <= 0)
                return true;

            if (badJobs.Count == 1)
                StatusMessage = string.Format("{0} in the Queue is not Ready: {1}.", badJobs[0].Name, badJobs[0].StatusMessage);
            else
                StatusMessage = string.Format("{0} jobs in the Queue are not Ready.", badJobs.Count);

            ClassLogger.Warn("{0} Job Queue Validation failed:", Name);
            var i = 0;
            foreach (var job in badJobs)
            {
                i++;
                ClassLogger.Warn("  {0}: {1} not Ready. Status: {2} ({3}).", i, job.Name, job.Status, job.StatusMessage);
            }
            return false;
        }


        /// <summary>
        /// Fires when someone or something changes a property on an AutomationEngine 
        /// contained in the automation engine's Queue property, such as clearing the queue
        /// or manually changing an existing element in the queue.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected async void JobQueue_ListChanged(object sender, ListChangedEventArgs e)
        {
            await HandleJobQueueChanged(sender, e);
        }

        /// <summary>
        /// Reacts to a change in the JobQueue: when a job's HasInitialized or Status changes after initialization
        /// and before processing has started, the status of this engine is re-evaluated.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual async Task HandleJobQueueChanged(object sender, ListChangedEventArgs e)
        {
            ClassLogger.Trace("{0} AutomationEngine.HandleJobQueueChanged() reached.", Name);

            // Only item changes to HasInitialized or Status, in the window after this engine
            // initialized and before it starts processing, cause a re-evaluation; list resets,
            // adds and removals are ignored.
            if (e.ListChangedType == ListChangedType.ItemChanged && HasInitialized && !HasStartedProcessing
                && e.PropertyDescriptor != null && (e.PropertyDescriptor.Name == "HasInitialized" || e.PropertyDescriptor.Name == "Status"))
                await ProcessStatus();
        }


        /// <summary>
        /// Called when the Source has changed or during initialization.
        /// Cancels and waits for any build already in progress, then creates the jobs for the current Source.
        /// </summary>
        protected async Task<bool> BuildJobQueue()
        {
            ClassLogger.Trace("{0} AutomationEngine.BuildJobQueue() reached.", Name);

            if (JobQueueIsBuilding)  //Bail if another run is currently building our list
            {
                // Cancelling only while the queue is unlocked means a build that finishes just as
                // processing starts is left alone; either way this call waits for it before going
                // on.
                if (!JobQueueIsLocked)
                    _listBuildingCTS.Cancel();  //..else we want it to keep running, because we may start processing soon.
                ClassLogger.Debug("{0} is already building a JobQueue. Waiting for that process to finish...", Name);
                await _listBuildingCompleted.Task;
            }

            // Checked after the wait as well as before it, because processing may have started
            // while the earlier build was finishing.
            if (JobQueueIsLocked)
            {
                ClassLogger.Warn("{0} cannot rebuild Job Queue once Processing has begun (current status: {1}", Name, Status);
                return false;
            }

            // The flag and a fresh completion source are set before the first await, so a second
            // caller arriving during CreateJobs sees the build as running and waits on this
            // build's task rather than on an already completed one.
            JobQueueIsBuilding = true;
            _listBuildingCompleted = new TaskCompletionSource<bool>();
            // Each build takes a fresh source, so a Cancel from a newer call stops only the build
            // that was running and never reaches the builds after it.
            _listBuildingCTS = new CancellationTokenSource();
            var cancelToken = _listBuildingCTS.Token; //grab the token now before it gets turned off somewhere in a long running method below.

            try
            {
                // Detaching the handler from the current list before CreateJobs replaces it keeps
                // the old list's changes from still calling this engine.
                var oldJobQueue = Jobs() as IBindingList;   //Unsubscribe from the binding list if we are pushing a different one onto ourselves.
                if (oldJobQueue != null)
                    UnsubscribeFromJobQueue(oldJobQueue);

                if (!ValidateSource(Source))
                {
                    ClassLogger.Debug("{0} cannot build JobQueue because it does not have a valid Source.",
                        Name);
                    return false;
                }

                await CreateJobs(cancelToken);

                if (ListUtilities.IsNullOrEmpty(Jobs()))
                {
                    ClassLogger.Warn("{0} failed to build new JobQueue.",
                        Name);
                    return false;
                }
            }
            catch (OperationCanceledException e)
            {
                ClassLogger.Info("{0} JobQueue building canceled.", Name);
                ClassLogger.Trace("{0} OperationCanceledException Details:", Name);
                ClassLogger.Trace(e);
                return false;
            }
            finally
            {
                // Runs on every exit from the try, including the early false returns and
                // cancellation, so waiters on the completion task are always released and the flag
                // is never left set.
                JobQueueIsBuilding = false;
                _listBuildingCompleted.TrySetResult(true);
            }

            // Runs after the finally, so the queue already reports as built while the jobs are
            // being initialized; it is skipped when the build returned false or was cancelled.
            if (PreInitializeChildJobs)   //This could be true because a derived class of ListEngine wants to pre-build every job in the queue before processing.
                await InitializeAllJobs(Jobs());

            ClassLogger.Trace("{0} BuildJobQueue() has completed successfully.", Name);
            return true;
        }


        /// <summary>
        /// Unsubscribe from any existing Queue.ListChanged events.
        /// </summary>
        /// <param name="jobQueue"></param>
        protected void UnsubscribeFromJobQueue(IBindingList jobQueue)
        {
            if (jobQueue != null)
            {
                jobQueue.ListChanged -= JobQueue_ListChanged;
                ClassLogger.Debug("{0} Unregistered existing JobQueue ListChanged event handler.", Name);
            }
        }

        /// <summary>
        /// Passes the cancellation token down to every job and initializes the jobs if any of them has not been initialized yet.
        /// </summary>
        /// <param name="jobs">A list of IAutomationEngines to call InitializeAsync() on.</param>
        protected virtual async Task<bool> InitializeAllJobs([NotNull] IEnumerable<AutomationProcessor> jobs)
        {
            if (jobs == null)
                throw new ArgumentNullException("jobs", "The jobs parameter is null");

            var list = jobs.ToList();
            if (list.Count <= 0)
                throw new ArgumentException("The jobs list contains no jobs.", "jobs");

            var notInitialized = new List<AutomationProcessor>();
            foreach (var job in list)
            {
                // Every job receives the current token, even when no initialization is needed.
                job.CancelToken = CancelToken; // always pass down cancellation token.
                // A job that has started initializing but not finished is not counted as not
                // initialized, since its Status is no longer Created.
                if (!job.HasInitialized && job.Status == AutomationStatuses.Created)
                    notInitialized.Add(job);
            }

            if (notInitialized.Count > 0)
            {
                // Once any job needs initialization, the initializer is run for every job in the
                // list, including ones that were already initialized.
                var jobInitializers = (from job in list select job.RunInitalizerAsync()).ToList();
                await Task.WhenAll(jobInitializers);
                // False here means initializers were run, not that they failed; true means none
                // had to be run.
                return false;
            }

            return true; //every job was already initialized, so nothing was run.
        }
    }
}
