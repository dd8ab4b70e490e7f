using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NLog;

namespace prirenix.Common.AutomationFramework
{
    /// <summary>
    /// <para>A class designed to automate the list-processing of List of Products using child AutomationProcessors</para>
    /// <para>Example Scenario: A driver needs to be installed for every printer on a list of drivers (a printer list)...
    /// this provides framework for processing all of the installs in parallelized or sequencial childJobs contained in this (ListEngine)</para>
    /// </summary>
    /// <typeparam name="TProduct">The object Type to answer and process against.</typeparam>
    public abstract class ProductListEngine<TProduct> : ListEngine<IAutomationProduct<IList<TProduct>>> where TProduct : class, IAutomationProduct<object>
    {
        protected ProductListEngine()
        {
            RequireSourceExists = true;
            PreInitializeChildJobs = true;
            RequireJobQueueChildrenReady = true;
        }

        #region private Fields

        private static readonly Logger ClassLogger = LogManager.GetCurrentClassLogger();

        private readonly object _listBuilderLock = new object();

        #endregion private Fields

        #region Properties

        /// <summary>
        ///  A job queue for processing the list
        /// </summary>
        public BindingList<AutomationProcessor<TProduct>> JobQueue
        {
            get { return _jobQueue; }
            // The ListChanged handler is moved from the old queue to the new one, so a replaced
            // queue stops raising events into this engine.
            private set
            {
                if (_jobQueue == value) return;

                //unsubscribe
                if (_jobQueue != null)
                    _jobQueue.ListChanged -= JobQueue_ListChanged;
                //resubscribe
                if (value != null)
                    value.ListChanged += JobQueue_ListChanged;
                //save
                SetProperty(ref _jobQueue, value, "JobQueue");
            }
        }

        private BindingList<AutomationProcessor<TProduct>> _jobQueue;

        protected override IEnumerable<AutomationProcessor> Jobs()
        {
            return JobQueue;
        }

        /// <summary>
        /// The concurrency limit of processing options when processing jobs.
        /// </summary>
        public int ProcessorConcurrencyLimit
        {
            get { return _processorConcurrencyLimit; }
            set
            {
                // Only negative values are reset, and they become 1. A value of 0 is kept and
                // means no limit on concurrency (see Process).
                if (value < 0)
                {
                    ClassLogger.Warn("{0} Processor Concurrency set to an invalid value ({1}). Reset to 1.", Name, value);
                    value = 1;
                }
                SetProperty(ref _processorConcurrencyLimit, value, "ProcessorConcurrencyLimit");
            }
        }

        private int _processorConcurrencyLimit = 1;

        #endregion Properties

        #region Implementation methods

        /// <summary>
        /// Provides the child processor that handles a single source item.
        /// </summary>
        /// <param name="source">The source item to be processed</param>
        protected abstract AutomationProcessor<TProduct> GetJobProcessor(TProduct source);

        /// <summary>
        /// Create a jobs queue of processors to be run by this ListBuilder
        /// </summary>
        protected sealed override async Task CreateJobs(CancellationToken cancelToken)
        {
            ClassLogger.Info("{0} Building a new Job Queue of {1} items...", Name, Source.Product.Count);

            // The build runs off the calling thread. The token only stops the build from starting;
            // it is not passed into GetProcessorList.
            var jobQueue = await Task.Run(() => GetProcessorList(Source.Product), cancelToken);

            // An empty or null queue only logs a warning. It is still assigned, and Process then
            // finds no unfinished jobs.
            if (jobQueue == null || jobQueue.Count <= 0)
            {
                ClassLogger.Warn("{0} Job Queue build produced an empty Processor list.", Name);
            }
            JobQueue = jobQueue;
        }

        /// <summary>
        /// Builds a new queue holding one child processor for each of the source items.
        /// </summary>
        /// <param name="sourceItems">An IList of the (already Source-set by child) processor items that need to be processed</param>
        protected virtual BindingList<AutomationProcessor<TProduct>> GetProcessorList(IEnumerable<TProduct> sourceItems)
        {
            ClassLogger.Trace("{0} ListProcessor.GetNewProcessorQueue() reached.", Name);

            // The lock keeps concurrent builds from running GetJobProcessor at the same time for
            // this engine.
            lock (_listBuilderLock)
            {
                //generate a new processor for each of the source items
                var outputProcessorQueue = new BindingList<AutomationProcessor<TProduct>>();

                foreach (var sourceItem in sourceItems)
                {
                    var jobProcessor = GetJobProcessor(sourceItem);

                    // Fail the whole build instead of queueing a child that cannot run, so one bad
                    // item stops the list before any child is processed.
                    if (jobProcessor == null || jobProcessor.Source == null) throw new InvalidOperationException(string.Format("The GetJobProcessor() method for this Source provided a null Processor (or one without a loaded Source): {0}", sourceItem.Product));

                    // Each child shares this engine's Options instance, so children follow the
                    // list-level settings.
                    jobProcessor.Options = Options;
                    // Manual configuration can only be switched off for children here, never
                    // switched on. A child keeps its own setting when this engine allows it.
                    if (!AllowManualConfiguration)
                    {
                        jobProcessor.AllowManualConfiguration = false;
                    }
                    ClassLogger.Debug("{0} Created Processor for Source: {1}", Name, sourceItem.Product);
                    outputProcessorQueue.Add(jobProcessor);
                }

                // The queue is fixed after building, so bound views cannot add or remove jobs
                // while they are being processed.
                outputProcessorQueue.AllowNew = false;
                outputProcessorQueue.AllowRemove = false;

                return outputProcessorQueue;
            }
        }

        private static IAutomationProcessorResult<object> GetNewListProcessorResult(IAutomationProduct<IList<TProduct>> initialProduct)
        {
            return new AutomationProcessorResult<IList<TProduct>> { ResultProduct = initialProduct };
        }

        /// <summary>
        /// <para>Builds a processing result for the whole processing list from the results of the 
        /// jobs in the queue and the state of the cancellationToken.</para> 
        /// </summary>
        /// <param name="jobQueue">The process list being operated against</param>
        /// <param name="cancellationToken">The cancellationToken to use in the processing result.</param>
        /// <returns>A processing result of the product's source list and the ReportedOutcome for this root operation</returns>
        /// <remarks> A list-processor will have a product that is a List of another product, and have child processors of that Product Type
        /// </remarks>
        private IAutomationProcessorResult<object> GetListProcessorResult(IList<AutomationProcessor<TProduct>> jobQueue, CancellationToken cancellationToken)
        {
            //copy the processing job results into a new, all-result IList
            IList<TProduct> resultProduct = jobQueue.Select(job => job.Result).ToList().AsReadOnly();

            //clone the source with this complete list
            var automationListProduct = ListProduct<TProduct>.GetAutomationListProduct(this, resultProduct);

            //create the standard result object
            var result = GetNewListProcessorResult(automationListProduct);

            //handle the "done" states
            var incompleteJobs = jobQueue.Where(job => job.Status != AutomationStatuses.Completed).ToList();

            // Every job reached Completed, so the list is Completed. An empty queue also lands
            // here, since there are no incomplete jobs.
            if (incompleteJobs.Count <= 0)
            {
                result.Status = AutomationStatuses.Completed;
                return result;
            }

            // A requested cancel outranks any mix of child states once at least one job is not
            // Completed.
            if (cancellationToken.IsCancellationRequested)
            {
                result.Status = AutomationStatuses.Canceled;
                return result;
            }

            //pull the list state
            var incompleteStates = incompleteJobs.Select(job => job.Status).Distinct().ToList();

            // The order of these checks is the priority. Configuring wins over Processing, then
            // Failed or Halted, then Canceled. The message shown is taken from the first matching
            // job in queue order.
            if (incompleteStates.Any(status => status == AutomationStatuses.Configuring))
            {
                result.Status = AutomationStatuses.Configuring;
                result.StatusMessage = incompleteJobs.First(job => job.Status == AutomationStatuses.Configuring).StatusMessage;
                return result;
            }

            // Some jobs are unfinished and none is Configuring, so the list reports Processing
            // rather than a final state.
            if (incompleteJobs.Any(job => !job.HasFinished))
            {
                result.Status = AutomationStatuses.Processing;
                return result;
            }

            // A child in Halted is reported as Failed at list level, not as Halted.
            if (incompleteStates.Any(status => status == AutomationStatuses.Failed || status == AutomationStatuses.Halted))
            {
                result.Status = AutomationStatuses.Failed;
                result.StatusMessage = incompleteJobs.First(job => job.Status == AutomationStatuses.Failed || job.Status == AutomationStatuses.Halted).StatusMessage;
                return result;
            }

            if (incompleteStates.Any(status => status == AutomationStatuses.Canceled))
            {
                result.Status = AutomationStatuses.Canceled;
                result.StatusMessage = incompleteJobs.First(job => job.Status == AutomationStatuses.Canceled).StatusMessage;
                return result;
            }

            // Every incomplete job has finished, but none is Failed, Halted, Canceled or
            // Configuring, so the list counts as Completed.
            result.Status = AutomationStatuses.Completed;
            return result;
        }

        #endregion Implementation methods

        #region Processing Methods

        /// <summary>
        /// Run the Automation processing steps: this runs the unfinished jobs of the queue in batches limited by the ProcessorConcurrencyLimit
        /// </summary>
        /// <param name="cancellationToken">Are canceled by canceling the Cancellation Token. Use a CancelTokenSource to do this.</param>
        /// <returns>The combined processing result of the whole list.</returns>
        protected override async Task<IAutomationProcessorResult<object>> Process(CancellationToken cancellationToken)
        {
            ClassLogger.Trace("{0} ListProcessor.Process() reached.", Name);
            // A value of -1 marks progress as unknown until the first batch finishes.
            ProgressPercentage = BusyPercentage;

            //Load the Job Queue if there's one needed (it needs to be concurrency safe)
            if (JobQueueIsBuilding)
            {
                await BuildJobQueue();
            }

            //check to see if this has already been processed
            var unProcessedJobs = JobQueue.Where(job => !job.HasFinished).ToList();

            while (unProcessedJobs.Count > 0)
            {
                var currentResult = GetListProcessorResult(JobQueue, cancellationToken);

                // The engine's own Status is checked, not the children's. A halt set on this
                // engine from outside takes effect between batches, never in the middle of one.
                if (Status == AutomationStatuses.Halted)
                {
                    currentResult.Status = AutomationStatuses.Halted;
                    return currentResult;
                }

                // These states stop the batch loop but hand back the partial result. A Configuring
                // child needs input before the rest can go on.
                if (currentResult.Status == AutomationStatuses.Configuring || currentResult.Status == AutomationStatuses.Canceled)
                {
                    return currentResult;
                }

                //process the unfinished jobs
                var currentTasks = ProcessorConcurrencyLimit <= 0 ? unProcessedJobs.Select(task => task.RunProcessorAsync()).ToList() : unProcessedJobs.Take(ProcessorConcurrencyLimit).Select(task => task.RunProcessorAsync()).ToList();

                //once all of the tasks are complete
                await Task.WhenAll(currentTasks);

                // Jobs that ended without HasFinished are picked up again on the next pass. The
                // loop only stops through a Halted, Configuring or Canceled early return, or when
                // every job has finished.
                unProcessedJobs = JobQueue.Where(job => !job.HasFinished).ToList();
                ProgressPercentage = CalculateProgressPercentage();
            }

            return GetListProcessorResult(JobQueue, cancellationToken);
        }

        #endregion Processing Methods
    }
}
