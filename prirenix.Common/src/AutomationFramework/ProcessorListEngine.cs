/*
 * Runs an ordered queue of processors, feeding each one's result product into the next. CreateJobs
 * builds the queue from GetProcessorList on a worker thread and assigns JobQueue. When a JobQueue
 * property change reaches HandlePropertyChangedAsync, ResetCurrentJob points CurrentJob at the
 * head job and runs its initializer. CurrentJob's Status changes can start processing through
 * CheckCurrentJobReady. ProcessEngine walks the unfinished jobs and stops at the first one that
 * still needs configuring, throws, fails, is canceled or ends in an unexpected status.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NLog;

namespace prirenix.Common.AutomationFramework
{
	public abstract class ProcessorListEngine<TProduct> : ListEngine<TProduct>
		where TProduct : class, IAutomationProduct<object>
	{
		private static readonly Logger ClassLogger = LogManager.GetCurrentClassLogger();

		#region Properties
		#region CurrentJob
		private AutomationProcessor<TProduct> _currentJob;
		/// <summary>
		/// With an empty or null queue the setter stores null whatever value is passed and shows
		/// BusyPercentage. With a non-empty queue, null is rejected.
		/// </summary>
		public AutomationProcessor<TProduct> CurrentJob
		{
			get { return _currentJob; }
			private set
			{
				if (_currentJob == value) return;

				ClassLogger.Debug("{0} previous Current Job: {1}", Name, (_currentJob != null) ? _currentJob.Name : "null");

				if (JobQueue == null || JobQueue.Count == 0)
				{
					ClassLogger.Debug("{0} Current Job set to null because JobQueue is empty.", Name);
					SubscribeCurrentJobEvents(null);
					SetProperty(ref _currentJob, null);
					ProgressPercentage = BusyPercentage;
				}
				else if (value == null)
				{
					throw new System.ArgumentNullException("value", "Current Job cannot be set to null while there is a valid Processor in the Queue.");
				}
				else
				{
					ClassLogger.Info("{0} Current Job: {1}", Name, value.Name);
					// Must run before SetProperty, because SubscribeCurrentJobEvents reads
					// CurrentJob as the old job whose handler it detaches.
					SubscribeCurrentJobEvents(value);
					SetProperty(ref _currentJob, value);
				}
			}
		}
		#endregion

		private BindingList<AutomationProcessor<TProduct>> _jobQueue;
		public BindingList<AutomationProcessor<TProduct>> JobQueue
		{
			get { return _jobQueue; }
			private set
			{
				if (_jobQueue == value) return;

				// Detaching from the replaced list keeps its later edits from reaching this
				// engine.
				if (_jobQueue != null) _jobQueue.ListChanged -= JobQueue_ListChanged;
				if (value != null) value.ListChanged += JobQueue_ListChanged;

				SetProperty(ref _jobQueue, value);
			}
		}
		#endregion

		/// <summary>
		/// Null until CreateJobs has assigned a queue.
		/// </summary>
		protected override IEnumerable<AutomationProcessor> Jobs() { return JobQueue; }
		protected abstract Task<BindingList<AutomationProcessor<TProduct>>> GetProcessorList(TProduct source);

		protected abstract IAutomationProcessorResult<object> GetProcessorResult(TProduct product);

		protected override async Task HandlePropertyChangedAsync(PropertyChangedEventArgs e)
		{
			await base.HandlePropertyChangedAsync(e);

			if (e.PropertyName == "JobQueue") await ResetCurrentJob();
		}

		protected override async Task<bool> Initialize()
		{
			if (!await base.Initialize()) return false;

			await ResetCurrentJob();

			return true;
		}

		protected sealed override async Task CreateJobs(CancellationToken cancelToken)
		{
			ClassLogger.Info($"{Name} Building a new Job Queue...");
			// The Task.Run overload unwraps the inner task, so the awaited value is the list
			// itself. The token only stops the work from starting.
			var processorList = await Task.Run(() => GetProcessorList(Source), cancelToken);
			// A null or empty list is still assigned, which later leaves CurrentJob null.
			if (processorList == null || processorList.Count <= 0) ClassLogger.Warn($"{Name} JobQueue build produced an empty Processor list.");

			JobQueue = processorList;
		}

		private async Task ResetCurrentJob()
		{
			ClassLogger.Trace("{0} ProcessingEngine.CheckCurrentJob() reached.", Name);

			// Skipping while processing or finished keeps a queue change from swapping the job
			// mid-run.
			if (HasFinished || Status == AutomationStatuses.Processing) return;

			// Reassigns only when the head differs. Example: with queue [A, B] and CurrentJob B,
			// CurrentJob becomes A and takes the engine's Source.
			if (JobQueue == null || JobQueue.Count == 0 || CurrentJob != JobQueue[0])
			{
				if (JobQueue != null && JobQueue.Count > 0)
				{
					ClassLogger.Info("{0} Job Queue Changed. Resetting Current Job.", Name);
					CurrentJob = JobQueue[0];
					CurrentJob.Source = Source;
				}
				else CurrentJob = null;
			}

			try
			{
				// Runs on every call, even when the current job did not change.
				if (CurrentJob != null) await CurrentJob.RunInitalizerAsync();
			}
			catch (System.Exception e)
			{
				ClassLogger.Fatal(e);
				StatusMessage = string.Format("Fatal Error: {0}: {1}", e.GetType(), e.Message);
				Status = AutomationStatuses.Halted;
			}
		}

		private void SubscribeCurrentJobEvents(AutomationProcessor<TProduct> newCurrentJob)
		{
			if (CurrentJob != null)
			{
				ClassLogger.Debug("{0} Unsubscribing from old Current Job's Events: {1}", Name, CurrentJob.Name);
				CurrentJob.PropertyChanged -= CurrentJob_PropertyChanged;
			}

			if (newCurrentJob != null)
			{
				// Only queue members may become current, so JobQueue is non-null on this path.
				if (!JobQueue.Contains(newCurrentJob)) throw new System.ArgumentException(
					string.Format("Provided Job ({0}) is not in the Job Queue.", newCurrentJob.Name),
					"newCurrentJob"
					);

				ClassLogger.Debug("{0} Subscribing to new Job's Events: {1}", Name, newCurrentJob.Name);
				newCurrentJob.PropertyChanged += CurrentJob_PropertyChanged;
			}
		}

		/// <summary>
		/// async void, so every awaited error is caught here. The sender check ignores late events
		/// from a previously current job.
		/// </summary>
		private async void CurrentJob_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (sender != CurrentJob) return;

			switch (e.PropertyName)
			{
				case "Status":
					try { await CheckCurrentJobReady(); }
					catch (System.Exception exception)
					{
						ClassLogger.Fatal(exception);
						StatusMessage = string.Format("Fatal Error: {0}: {1}", exception.GetType(), exception.Message);
						Status = AutomationStatuses.Halted;
					}
					break;
				// A job that reports its own CurrentJob change only triggers a progress
				// recalculation.
				case "CurrentJob":
					ClassLogger.Info("{0} activated new Job: {1}", Name, CurrentJob.Name);
					ProgressPercentage = CalculateProgressPercentage();
					break;
			}
		}

		private async Task CheckCurrentJobReady()
		{
			// Processing starts automatically only if the engine waits in Configuring, has
			// initialized, has not finished, and the job has just become Ready.
			if (Status == AutomationStatuses.Configuring
				&& CurrentJob.Status == AutomationStatuses.Ready
				&& HasInitialized
				&& !HasFinished)
				await ProcessStatus();
		}

		protected override bool ValidateProcessorReady()
		{
			if (!base.ValidateProcessorReady()) return false;

			// Falls back to the head job. The engine counts as ready once that job has left
			// Configuring.
			if (CurrentJob == null) CurrentJob = JobQueue[0];
			return CurrentJob.Status != AutomationStatuses.Configuring;
		}

		protected override async Task<IAutomationProcessorResult<object>> Process(CancellationToken cancellationToken)
		{
			return await ProcessEngine(cancellationToken);
		}

		private async Task<IAutomationProcessorResult<object>> ProcessEngine(CancellationToken cancellationToken)
		{
			ClassLogger.Trace("{0} ProcessingEngine.ProcessEngine() reached.", Name);

			ProgressPercentage = BusyPercentage;
			// A pending queue build is completed before any job runs.
			if (JobQueueIsBuilding) await BuildJobQueue();
			// The first result wraps Source, so the first processor receives Source's product.
			var result = GetProcessorResult(Source);
			ProgressPercentage = CalculateProgressPercentage();
			
			// Finished jobs are skipped, so a rerun resumes after the last completed job.
			foreach (var processor in JobQueue.Where(processor => !processor.HasFinished))
			{
				await LoadProcessor(processor, result.ResultProduct, cancellationToken);

				// A job still in Configuring pauses the whole run, and the engine reports that
				// job's status and message.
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
				catch (System.Exception e)
				{
					// Cancellation becomes Canceled with the job's index. Any other exception
					// becomes Failed and is logged.
					if (e is System.OperationCanceledException)
					{
						result.Status = AutomationStatuses.Canceled;
						result.StatusMessage = string.Format("{0} Canceled at Job {1} ({2}).", Name, JobQueue.IndexOf(processor), processor.Name);
					}
					else
					{
						result.Status = AutomationStatuses.Failed;
						result.StatusMessage = string.Format("Error: {0}: {1}", e.GetType(), e.Message);

						ClassLogger.Error("{0} Queue Failed: Job {1} ({2}) Generated error: {3}", Name, JobQueue.IndexOf(processor), processor.Name, e.Message);
						ClassLogger.Debug(e);
					}
					return result;
				}
				// The next result is built from this job's Result, so its ResultProduct becomes
				// the next job's Source.
				result = GetProcessorResult(processor.Result);
				result.Status = processor.Status;
				result.StatusMessage = processor.StatusMessage;
				ProgressPercentage = CalculateProgressPercentage();

				switch (result.Status)
				{
					case AutomationStatuses.Completed:
						break;
					case AutomationStatuses.Failed:
					case AutomationStatuses.Canceled:
						return result;
					// Any status other than Completed, Failed or Canceled, such as Ready, counts
					// as a queue failure.
					default:
						ClassLogger.Error("{0} Queue Failed: Job {1} ({2}) exited with an invalid state: {3}",
							Name, JobQueue.IndexOf(processor), processor.Name, processor.Status);
						result.Status = AutomationStatuses.Failed;
						return result;
				}
			}

			// After all jobs complete, this is the last job's result. With no unfinished jobs, it
			// is the result built from Source.
			return result;
		}

		private async Task<AutomationStatuses> LoadProcessor(AutomationProcessor<TProduct> processor, IAutomationProduct<object> source, CancellationToken cancellationToken)
		{
			processor.CancelToken = cancellationToken;
			// The cast throws InvalidCastException if the product is not a TProduct.
			processor.Source = (TProduct)source;
			// Assigning CurrentJob moves the event subscription to this job, which must belong to
			// JobQueue.
			CurrentJob = processor;
			return await processor.RunInitalizerAsync();
		}
	}
}
