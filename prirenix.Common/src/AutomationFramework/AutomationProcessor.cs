/*
 * Runs one automation job as a state machine driven by status: Created, then Initializing,
 * Configuring or Ready, then Processing, ending in Completed, Failed, Canceled or Halted. Each
 * Status assignment raises a property-change event that the processor handles itself. The handler
 * calls the matching Handle* step, and whatever status that step returns is assigned back to
 * Status, which drives the next step. Callers use StartInitializer or RunInitalizerAsync, then
 * StartProcessor or RunProcessorAsync; with AutoRun set, Ready moves on to Processing by itself.
 * Two TaskCompletionSource signals let async callers await initialization and finishing, and a
 * semaphore keeps a cancellation watcher waiting until the processor finishes.
 */
namespace prirenix.Common.AutomationFramework
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using prirenix.Common.Base;

    using NLog;

    /// <summary>
    /// Status, the Has* flags and the two signals are the state shared by all steps. Each Has*
    /// setter checks Status before accepting a value, so a step has to reach the right Status
    /// before it flips a flag.
    /// </summary>
    public abstract class AutomationProcessor : NotifyPropertyChangedBase, IAutomationProcessor
    {
        /// <summary>
        /// Progress value meaning busy with no measurable amount. ProgressPercentage accepts it as
        /// the lower end of its -1 to 100 range, and initialization shows it while Initialize runs.
        /// </summary>
        public const int BusyPercentage = -1;

        private static readonly Logger ClassLogger = LogManager.GetCurrentClassLogger();

        private string _name;

        private bool _autoRun;

        private AutomationStatuses _status;

        /// <summary>
        /// Guards the check-and-assign in the Status setter. A C# lock is reentrant on one thread,
        /// so a handler that sets Status again before its first real await runs nested inside the
        /// lock instead of deadlocking.
        /// </summary>
        private readonly object _statusLock = new object();

        private string _statusMessage;

        private int _progressPercentage;

        private IAutomationOptions _options;

        private bool _hasInitialized;

        private bool _hasFinished;

        /// <summary>
        /// The field initializer is what makes the default true; the DefaultValue attribute on the
        /// property is only metadata.
        /// </summary>
        private bool _allowManualConfiguration = true;

        /// <summary>
        /// Given a result once HasFinished becomes true; RunProcessorAsync awaits it.
        /// </summary>
        private readonly TaskCompletionSource<bool> _signalHasFinished;

        /// <summary>
        /// Given a result when Status first passes Initializing. It is canceled instead if the
        /// processor finishes with a negative Status before initializing, so a waiter in
        /// RunInitalizerAsync sees an OperationCanceledException.
        /// </summary>
        private readonly TaskCompletionSource<bool> _signalHasInitialized;

        /// <summary>
        /// Starts at zero with a maximum of one, so WatchForCancellation blocks on it until the
        /// HasFinished handler releases it or the token fires.
        /// </summary>
        private readonly SemaphoreSlim _semaphoreCancellationWatcher;

        /// <summary>
        /// The default token cannot be canceled, and then no watcher starts.
        /// </summary>
        private CancellationToken _cancelToken;

        private bool _hasStartedProcessing;

        protected AutomationProcessor()
        {
            // Reading Name here already stores the runtime type name in _name.
            ClassLogger.Trace("{0} Entering AutomationProcessor.cs Constructor (Status: {1}).", this.Name, this.Status);

            // Assigning Options subscribes to its changes. Status is still Created, the enum's
            // zero value, so the resulting event reaches only the default branch of the property
            // handler and changes nothing.
            this.Options = new AutomationOptions();

            // The processor listens to its own PropertyChanged; that handler is what turns each
            // Status assignment into the next step.
            this.PropertyChanged += this.AutomationProcessor_PropertyChanged;
            this.ProgressChanged += this.AutomationProcessor_ProgressChanged;

            this._signalHasInitialized = new TaskCompletionSource<bool>();
            this._signalHasFinished = new TaskCompletionSource<bool>();

            this._semaphoreCancellationWatcher = new SemaphoreSlim(0, 1);

            ClassLogger.Trace("{0} Exiting AutomationProcessor.cs Constructor (Status: {1}).", this.Name, this.Status);
        }

        #region Properties and Methods that need to be implemented by child class
        public string Name
        {
            get
            {
                // Falls back lazily to the runtime type name. For example, a subclass named
                // FooProcessor reports "FooProcessor" until it is renamed.
                if (String.IsNullOrEmpty(this._name))
                {
                    this._name = this.GetType().Name;
                }

                return this._name;
            }

            set
            {
                // A rename is logged only when a name is already stored. Any earlier read of Name
                // stores the type name, so later assignments are logged.
                if (!String.IsNullOrEmpty(this._name))
                {
                    ClassLogger.Info("{0} Processor renamed to: {1}", this._name, value);
                }

                this._name = value;
            }
        }

        public bool AutoRun
        {
            get
            {
                return this._autoRun;
            }

            set
            {
                // AutoRun also makes AllowManualConfiguration read false. It also makes
                // StartProcessor return early, because HandleProcessorReady moves an auto-running
                // processor to Processing itself.
                this.SetProperty(ref this._autoRun, value);
            }
        }

        [DefaultValue(true)]
        public bool AllowManualConfiguration
        {
            get
            {
                // Reads false whenever AutoRun is on, whatever the field holds. While it reads
                // false, a request for Configuring turns into Failed.
                return !this.AutoRun && this._allowManualConfiguration;
            }

            set
            {
                // Disabling is always allowed; enabling is refused only while AutoRun is on.
                if (value && this.AutoRun)
                {
                    throw new InvalidOperationException("Manual Configuration cannot be enabled when AutoRunning.");
                }

                this.SetProperty(ref this._allowManualConfiguration, value);
            }
        }

        public AutomationStatuses Status
        {
            get
            {
                return this._status;
            }

            protected set
            {
                lock (this._statusLock)
                {
                    // Backward moves are checked against the enum order, from Halted (-3) up to
                    // Completed (5). Going back to Created or Initializing is refused, and so is
                    // going back to Ready: for example, Processing (4) to Ready (3) throws. Going
                    // back to Configuring or to any negative outcome is allowed.
                    if (this._status > value)
                    {
                        if (value >= AutomationStatuses.Created && value < AutomationStatuses.Configuring)
                        {
                            throw new ArgumentException(string.Format("Cannot set Status to {0}. The processor cannot be reinitialized (current status: {1}).", value, this.Status), "value");
                        }

                        if (value == AutomationStatuses.Ready)
                        {
                            throw new ArgumentException("The Processor cannot be set back to Ready directly while Processing or finished.");
                        }
                    }

                    // When manual configuration is not allowed, Configuring becomes Failed and the
                    // existing message gets a prefix. For example, an AutoRun processor whose
                    // validation fails ends Failed with the message "AutoRun Failed: ...".
                    if (!this.AllowManualConfiguration && value == AutomationStatuses.Configuring)
                    {
                        ClassLogger.Error(this.AutoRun ? "{0} AutoRun Failed: The Processor requires manual configuration." : "{0} Failed: Manual configuration is disabled for this Processor.", this.Name);
                        value = AutomationStatuses.Failed;
                        this.StatusMessage = string.Format(this.AutoRun ? "AutoRun Failed: {0}" : "Configuring Disabled: {0}", this.StatusMessage);
                    }

                    ClassLogger.Debug("{0} Status changing to: {1} (Previous status: {2}).", this.Name, value, this._status);

                    // This assignment is made while the lock is still held, and it raises the
                    // event that drives AutomationProcessor_PropertyChanged.
                    this.SetProperty(ref this._status, value);

                    // A halted processor has finished, which releases anyone awaiting RunProcessorAsync.
                    if (value == AutomationStatuses.Halted)
                    {
                        this.HasFinished = true;
                    }
                }
            }
        }

        public bool HasInitialized
        {
            get
            {
                return this._hasInitialized;
            }

            private set
            {
                if (this._hasInitialized == value)
                {
                    return;
                }

                // True is accepted only once Status is past Initializing. Setting true at
                // Initializing or below, including the negative outcomes, throws
                // InvalidOperationException. Resetting to false after true also throws:
                // InvalidOperationException at Initializing or below, ArgumentException otherwise.
                if (value && this.Status > AutomationStatuses.Initializing)
                {
                    this.SetProperty(ref this._hasInitialized, true);
                    return;
                }

                if (this.Status <= AutomationStatuses.Initializing)
                {
                    throw new InvalidOperationException(string.Format("Processor {0} completed Initialization in an invalid state (Status: {1}", this.Name, this.Status));
                }

                throw new ArgumentException(string.Format("Processor {0} has already been Initialized (this value is write-once only).", this.Name), "value");
            }
        }

        public bool HasStartedProcessing
        {
            get
            {
                return this._hasStartedProcessing;
            }

            private set
            {
                if (this._hasStartedProcessing == value)
                {
                    return;
                }

                // True is accepted only while Processing, which HandleStatusChange checks just
                // before calling HandleProcessorProcessing. False is accepted only while
                // Configuring, where HandleProcessorConfiguration resets the flag; a change to
                // false at any other status throws.
                if (value && this.Status == AutomationStatuses.Processing)
                {
                    this.SetProperty(ref this._hasStartedProcessing, true);
                    return;
                }

                if (value && this.Status != AutomationStatuses.Processing)
                {
                    throw new InvalidOperationException(string.Format("Processor {0} attempted to start Processing when it is in the wrong state (Status: {1}", this.Name, this.Status));
                }

                if (!value && this.Status == AutomationStatuses.Configuring)
                {
                    this.SetProperty(ref this._hasStartedProcessing, false);
                    return;
                }

                throw new ArgumentException(string.Format("Processor {0} has already been begun Processing (this value is write-once only).", this.Name), "value");
            }
        }

        public bool HasFinished
        {
            get
            {
                return this._hasFinished;
            }

            private set
            {
                // False is ignored, so the flag never goes back once it is set.
                if (!value)
                {
                    return;
                }

                // Only terminal statuses qualify: the negative outcomes (Halted, Failed,
                // Canceled), or Completed, which is the one status above Processing.
                if (this.Status < AutomationStatuses.Created || this.Status > AutomationStatuses.Processing)
                {
                    this.SetProperty(ref this._hasFinished, true);
                    return;
                }

                throw new ArgumentException(string.Format("The Processor cannot be set to Finished because it does not have a finished Status (current Status: {0}", this.Status), "value");
            }
        }

        public string StatusMessage
        {
            get { return this._statusMessage; }
            protected set
            {
                this.SetProperty(ref this._statusMessage, value);
            }
        }

        public int ProgressPercentage
        {
            get
            {
                return this._progressPercentage;
            }

            protected set
            {
                // The range check comes before the store, so a bad value keeps the old percentage
                // and raises no event.
                if (value < BusyPercentage || value > 100)
                {
                    throw new ArgumentOutOfRangeException("value", value, "Valid Range: -1 through 100");
                }

                this.SetProperty(ref this._progressPercentage, value);
                // ProgressChanged is raised after each valid store; the constructor's own
                // subscriber only logs it.
                this.OnProgressChanged(new ProgressChangedEventArgs(value, null));
            }
        }

        public IAutomationOptions Options
        {
            get
            {
                return this._options;
            }
            set
            {
                // Options can be replaced up to Ready, and only before the processor finishes.
                if (this.HasFinished || this.Status > AutomationStatuses.Ready)
                {
                    throw new InvalidOperationException("Processor cannot be reconfigured once Processing has begun.");
                }

                // The handler moves from the old options to the new ones, so only the current
                // options can trigger a re-evaluation. A null value is accepted and leaves no
                // subscription.
                if (this._options != null)
                {
                    this._options.PropertyChanged -= this.Options_PropertyChanged;
                }

                if (value != null)
                {
                    value.PropertyChanged += this.Options_PropertyChanged;
                }

                this.SetProperty(ref this._options, value);
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// This handler drives the state engine, and it only reacts to the processor's own
        /// properties. Once Halted is reached, every change but HasFinished is ignored, which stops
        /// the Status chain. Being async void, its exceptions cannot be awaited by the setter that
        /// raised the event.
        /// </summary>
        private async void AutomationProcessor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Events from other senders are ignored. After Halted only HasFinished still gets
            // through, so callers awaiting the finish signal are released.
            if (sender == this && (this.Status != AutomationStatuses.Halted || e.PropertyName == "HasFinished"))
            {
                switch (e.PropertyName)
                {
                    case "Status":
                        ClassLogger.Trace("{0} Handling Status Changed event. New Status: {1}", this.Name, this.Status);
                        // The first Status past Initializing marks initialization done and
                        // completes the init signal. Because TrySetResult is used, later statuses
                        // do no harm.
                        if (this.Status > AutomationStatuses.Initializing)
                        {
                            this.HasInitialized = true;
                            this._signalHasInitialized.TrySetResult(true);
                        }

                        // This is the step chain: ProcessStatus runs the handler for the new
                        // Status and assigns its result, which raises this event again.
                        await this.ProcessStatus();

                        break;
                    case "StatusMessage":
                        ClassLogger.Trace("{0} Handling StatusMessage Changed event.", this.Name);
                        await this.HandleStatusMessage();

                        break;
                    // Each new token starts another watcher that waits on the semaphore with that
                    // token.
                    case "CancelToken":
                        await this.WatchForCancellation();

                        break;
                    case "HasFinished":
                        this._signalHasFinished.TrySetResult(true);

                        // The semaphore's maximum is one, so it is released only when its count is
                        // zero. Releasing it ends the cancellation watcher without marking the
                        // processor Canceled.
                        if (this._semaphoreCancellationWatcher.CurrentCount == 0)
                        {
                            this._semaphoreCancellationWatcher.Release();
                        }

                        // A processor that finished with a negative Status before initializing
                        // cancels the init signal, so RunInitalizerAsync stops waiting.
                        if (!this.HasInitialized && this.Status < AutomationStatuses.Created)
                        {
                            this._signalHasInitialized.TrySetCanceled();
                        }

                        break;
                    default:
                        // Any other change to the processor's own properties while Configuring
                        // runs the step again, so subclass settings can move it on to Ready.
                        if (this.Status == AutomationStatuses.Configuring)
                        {
                            await this.ProcessStatus();
                        }

                        break;
                }
            }
        }

        private async void Options_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // if something changed in our options during configuration, re-evaluate our status
            if (this.Status == AutomationStatuses.Configuring || this.Status == AutomationStatuses.Ready)
            {
                await this.ProcessStatus();
            }
        }
        #endregion

        #region State Engine
        /// <summary>
        /// Every exception from a step ends up here, including those from subclass handlers. It is
        /// logged and described in StatusMessage, and the processor goes to Halted, which also
        /// marks it finished.
        /// </summary>
        protected async Task ProcessStatus()
        {
            try
            {
                // Handle our current status to determine and transition to our next status
                this.Status = await this.HandleStatusChange(this.Status);
            }
            catch (Exception ex)
            {
                ClassLogger.Fatal(ex);
                this.StatusMessage = string.Format("Fatal Error: {0}: {1}", ex.GetType(), ex.Message);
                this.Status = AutomationStatuses.Halted;
            }
        }

        private async Task<AutomationStatuses> HandleStatusChange(AutomationStatuses status)
        {
            // The guard checks the live Status, not the argument, so once halted the processor
            // returns Halted whatever status was passed.
            if (this.Status == AutomationStatuses.Halted)
            {
                return AutomationStatuses.Halted;
            }

            switch (status)
            {
                // Terminal outcomes set HasFinished before calling the subclass handler, which
                // releases RunProcessorAsync. Status is already terminal at this point, so the
                // setter accepts the value.
                case AutomationStatuses.Canceled:
                    ClassLogger.Warn("Processor Canceled: {0}", this.Name);
                    this.HasFinished = true;
                    return await this.HandleProcessorCancellation();
                case AutomationStatuses.Created:
                    ClassLogger.Info("Processor Created: {0}", this.Name);
                    return await this.HandleProcessorCreation();
                case AutomationStatuses.Initializing:
                    ClassLogger.Info("Initializing Processor: {0}", this.Name);

                    // Each active step checks for cancellation first and reports Canceled in its
                    // place.
                    if (this.CancelToken.IsCancellationRequested)
                    {
                        return await Task.FromResult(AutomationStatuses.Canceled);
                    }

                    return await this.HandleProcessorInitialization();
                case AutomationStatuses.Configuring:
                    ClassLogger.Info("Configuring Processor: {0}", this.Name);

                    if (this.CancelToken.IsCancellationRequested)
                    {
                        return await Task.FromResult(AutomationStatuses.Canceled);
                    }

                    return await this.HandleProcessorConfiguration();
                case AutomationStatuses.Ready:
                    ClassLogger.Info("Processor Ready: {0}", this.Name);

                    if (this.CancelToken.IsCancellationRequested)
                    {
                        return await Task.FromResult(AutomationStatuses.Canceled);
                    }

                    return await this.HandleProcessorReady();
                case AutomationStatuses.Processing:
                    ClassLogger.Info("Processor Processing: {0}", this.Name);

                    if (this.CancelToken.IsCancellationRequested)
                    {
                        return await Task.FromResult(AutomationStatuses.Canceled);
                    }

                    // HasStartedProcessing is set before Process runs, so a repeated Processing
                    // event returns Processing without starting a second run.
                    if (!this.HasStartedProcessing)
                    {
                        this.HasStartedProcessing = true;
                        return await this.HandleProcessorProcessing();
                    }

                    return await Task.FromResult(AutomationStatuses.Processing);
                case AutomationStatuses.Completed:
                    ClassLogger.Info("Processor Completed: {0}", this.Name);
                    this.HasFinished = true;
                    return await this.HandleProcessorCompletion();
                case AutomationStatuses.Failed:
                    ClassLogger.Error("Processor Failed: {0}", this.Name);
                    this.HasFinished = true;
                    return await this.HandleProcessorFailure();
                default:
                    // Halted never reaches this branch, because the guard above returns first.
                    throw new NotImplementedException(string.Format("AutomationStatus {0} is not implemented!", status));
            }
        }
        #endregion

        #region Messaging/Ui Updates
        /// <summary>
        /// Task.Yield lets the rest run after the setter that raised the event has returned. The
        /// log level follows the Status read afterwards: Fatal for Halted, Error for Failed, Warn
        /// for Canceled and Configuring, Info otherwise. Empty messages are not logged.
        /// </summary>
        protected virtual async Task HandleStatusMessage()
        {
            if (!string.IsNullOrEmpty(this.StatusMessage))
            {
                await Task.Yield();
                var formattedMessage = string.Format("{0}: {1}", this.Name, this.StatusMessage);
                switch (this.Status)
                {
                    case AutomationStatuses.Halted:
                        ClassLogger.Fatal(formattedMessage);
                        break;
                    case AutomationStatuses.Failed:
                        ClassLogger.Error(formattedMessage);
                        break;
                    case AutomationStatuses.Canceled:
                        ClassLogger.Warn(formattedMessage);
                        break;
                    case AutomationStatuses.Configuring:
                        ClassLogger.Warn(formattedMessage);
                        break;
                    default:
                        ClassLogger.Info(formattedMessage);
                        break;
                }
            }
        }
        #endregion

        #region ProgressTracking
        public event ProgressChangedEventHandler ProgressChanged;

        private void OnProgressChanged(ProgressChangedEventArgs e)
        {
            // Copying the delegate first means a subscriber removed between the null check and the
            // call cannot cause a null invocation.
            var handler = this.ProgressChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void AutomationProcessor_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            ClassLogger.Debug("{0} Progress Changed: {1}", this.Name, this.ProgressPercentage);
        }
        #endregion

        #region Status Transition To-do Stuff
        // this function calculates the progress as a percentage of steps complete
        protected virtual int CalculateProgressPercentage()
        {
            // Counts three steps: initialized, processing started and completed. Before
            // initialization the result is 0. With one step it is 33; initialized and started
            // gives 2/3 = 66.67, rounded to 67; all three give 100.
            if (!this.HasInitialized)
            {
                return 0;
            }

            var completedSteps = 0;

            if (this.HasInitialized)
            {
                completedSteps++;
            }

            if (this.HasStartedProcessing)
            {
                completedSteps++;
            }

            if (this.Status == AutomationStatuses.Completed)
            {
                completedSteps++;
            }

            return (int)Math.Round((completedSteps / (double)3) * 100);
        }

        protected virtual async Task<AutomationStatuses> HandleProcessorCreation()
        {
            ClassLogger.Trace("{0} AutomationProcessor.HandleProcessorCreation() reached.", this.Name);
            // The base step keeps the status at Created, so nothing advances until
            // StartInitializer is called.
            return await Task.FromResult(AutomationStatuses.Created);
        }

        protected virtual bool ShouldAutoInitialize()
        {
            return false;
        }

        public void StartInitializer()
        {
            // A requested cancellation takes precedence over the state check and moves straight to
            // Canceled.
            if (this.CancelToken.IsCancellationRequested)
            {
                this.Status = AutomationStatuses.Canceled;
                return;
            }

            // Only a Created processor can start initializing; a second call throws.
            if (this.Status != AutomationStatuses.Created)
            {
                throw new InvalidOperationException(string.Format("Cannot initialize Processor {0} because has already been initialized (current Status: {1}).", this.Name, this.Status));
            }

            // This assignment starts the chain that runs through HandleProcessorInitialization.
            this.Status = AutomationStatuses.Initializing;
        }

        public async Task<AutomationStatuses> RunInitalizerAsync()
        {
            // Returns at once when there is nothing to wait for: the processor is already
            // initialized, has finished, or has Status at Configuring or beyond.
            if (this.HasInitialized || this.HasFinished || this.Status >= AutomationStatuses.Configuring)
            {
                return this.Status;
            }

            // if the status is Created, someone might be trying to initialize us directly without initializing us ourselves
            if (this.Status == AutomationStatuses.Created)
            {
                // When Status is already Initializing, another caller started it, and this call
                // only waits.
                this.StartInitializer();
            }

            try
            {
                // Waits for the first Status past Initializing. A canceled signal shows up as
                // OperationCanceledException and is only logged; the current Status is returned
                // either way.
                await this._signalHasInitialized.Task;
            }
            catch (OperationCanceledException ex)
            {
                ClassLogger.Trace(ex);
                ClassLogger.Debug("{0} Cancellation Request Received.", this.Name);
            }

            return this.Status;
        }

        private async Task<AutomationStatuses> HandleProcessorInitialization()
        {
            // Guards against a repeat entry and keeps whatever Status is current.
            if (this.HasFinished || this.Status > AutomationStatuses.Initializing)
            {
                ClassLogger.Warn("{0} Re-entered Initialization with an invalid Status ({1}). Preserving original status.", this.Name, this.Status);
                return await Task.FromResult(this.Status);
            }

            // Progress shows busy (-1) while Initialize runs, then the step count afterwards.
            this.ProgressPercentage = AutomationProcessor.BusyPercentage;

            bool initResult;
            try
            {
                // A throwing Initialize counts as a false result, so it leads to Failed rather
                // than Halted.
                initResult = await this.Initialize();
            }
            catch (Exception ex)
            {
                ClassLogger.Error("{0} Initialization error: {1}", this.Name, ex.Message);
                ClassLogger.Error("Error Details:");
                ClassLogger.Error(ex);
                initResult = false;
            }

            this.ProgressPercentage = this.CalculateProgressPercentage();

            if (!initResult)
            {
                ClassLogger.Fatal("{0} Initialization Failed.", this.Name);
                return await Task.FromResult(AutomationStatuses.Failed);
            }

            // Validation runs while Status is still Initializing, where the base
            // ValidateProcessorReady returns true, so the base class goes straight to Ready unless
            // an override decides otherwise. A Configuring result becomes Failed when manual
            // configuration is not allowed.
            return this.ValidateProcessorReady()
                       ? await Task.FromResult(AutomationStatuses.Ready)
                       : await Task.FromResult(AutomationStatuses.Configuring);
        }

        /// <summary>
        /// Returns true by default; returning false or throwing sends the processor to Failed.
        /// </summary>
        protected virtual async Task<bool> Initialize()
        {
            return await Task.FromResult(true);
        }

        private async Task WatchForCancellation()
        {
            if (this.CancelToken.CanBeCanceled)
            {
                try
                {
                    // Blocks until the semaphore is released when the processor finishes, or until
                    // the token is canceled.
                    await this._semaphoreCancellationWatcher.WaitAsync(this.CancelToken);
                }
                catch (Exception ex)
                {
                    // Cancellation moves the processor to Canceled; any other error halts it with
                    // a fatal message.
                    if (ex is OperationCanceledException)
                    {
                        ClassLogger.Trace(ex);
                        ClassLogger.Debug("{0} Cancellation Request Received.", this.Name);
                        this.Status = AutomationStatuses.Canceled;
                    }
                    else
                    {
                        ClassLogger.Fatal(ex);
                        this.StatusMessage = string.Format("Fatal Error: {0}: {1}", ex.GetType(), ex.Message);
                        this.Status = AutomationStatuses.Halted;
                    }
                }
            }
        }

        protected virtual bool ValidateProcessorReady()
        {
            // The base rule counts the processor as ready whenever Status lies strictly between
            // Created and Processing, that is Initializing, Configuring or Ready. A successful
            // check also clears StatusMessage.
            if (this.Status > AutomationStatuses.Created && this.Status < AutomationStatuses.Processing)
            {
                this.StatusMessage = string.Empty;
                return true;
            }

            return false;
        }

        protected virtual async Task<AutomationStatuses> HandleProcessorConfiguration()
        {
            ClassLogger.Trace("{0} AutomationProcessor.HandleProcessorConfiguration() reached.", this.Name);

            // A repeat entry after Ready, or after finishing, keeps its Status.
            if (this.HasFinished || this.Status > AutomationStatuses.Ready)
            {
                ClassLogger.Warn("{0} Re-entered Configuration with an invalid Status ({1}). Preserving original status.", this.Name, this.Status);
                return await Task.FromResult(this.Status);
            }

            // On success the started flag is reset while Status is still Configuring, the only
            // status where its setter accepts false, and the processor moves to Ready.
            if (this.ValidateProcessorReady())
            {
                this.HasStartedProcessing = false;
                return await Task.FromResult(AutomationStatuses.Ready);
            }

            if (this.CancelToken.IsCancellationRequested)
            {
                return await Task.FromResult(AutomationStatuses.Canceled);
            }

            // caclulate the % completed in configuring and update the progress bar
            this.ProgressPercentage = this.CalculateProgressPercentage();

            // Staying at Configuring means waiting for an option or property change to run this
            // step again.
            return await Task.FromResult(AutomationStatuses.Configuring);
        }

        private async Task<AutomationStatuses> HandleProcessorReady()
        {
            ClassLogger.Trace("{0} AutomationProcessor.HandleProcessorReady() reached.", this.Name);

            ClassLogger.Debug("{0} Validating Ready Status", this.Name);
            // Ready is validated again each time it is entered. A failure moves back to
            // Configuring, which the Status setter allows as a backward move.
            if (!this.ValidateProcessorReady())
            {
                ClassLogger.Debug("  {0} Ready Validation Failed.", this.Name);
                return await Task.FromResult(AutomationStatuses.Configuring);
            }

            // With AutoRun the processor moves straight to Processing; otherwise it stays Ready
            // and waits for StartProcessor.
            if (this.ShouldAutoRun())
            {
                ClassLogger.Info("  {0} AutoRun enabled.", this.Name);
                this.StatusMessage = string.Format("{0} AutoRunning...", this.Name);
                this.ProgressPercentage = this.CalculateProgressPercentage();

                return await Task.FromResult(AutomationStatuses.Processing);
            }
            else
            {
                ClassLogger.Info("  {0} AutoRun disabled.", this.Name);
                this.ProgressPercentage = this.CalculateProgressPercentage();
                this.StatusMessage = string.Empty;

                return await Task.FromResult(AutomationStatuses.Ready);
            }
        }

        protected virtual bool ShouldAutoRun()
        {
            ClassLogger.Trace("{0} AutomationProcessor.ShouldAutoRun() reached.", this.Name);

            // Only a Ready processor can auto-run.
            if (this.Status != AutomationStatuses.Ready)
            {
                return false;
            }

            // Cancellation is applied here as a side effect, before AutoRun is read.
            if (this.CancelToken.IsCancellationRequested)
            {
                this.Status = AutomationStatuses.Canceled;
                return false;
            }

            ClassLogger.Debug("{0} AutoRun Setting: {1}", this.Name, this.AutoRun);
            return this.AutoRun;
        }

        public AutomationStatuses StartProcessor()
        {
            ClassLogger.Trace("{0} AutomationProcessor.StartProcessor() reached.", this.Name);

            // An AutoRun processor is started by HandleProcessorReady, so this call only returns
            // the current Status. The same happens once processing has begun or the processor has
            // finished.
            if (this.HasStartedProcessing || this.HasFinished || this.AutoRun)
            {
                return this.Status;
            }

            if (this.CancelToken.IsCancellationRequested)
            {
                this.Status = AutomationStatuses.Canceled;
                return AutomationStatuses.Canceled;
            }

            // Because of short-circuit evaluation, ValidateProcessorReady is called only when
            // Status is Ready.
            if (this.Status != AutomationStatuses.Ready || !this.ValidateProcessorReady())
            {
                if (this.Status == AutomationStatuses.Ready)
                {
                    // if after manual interaction, the processor re-evaluates its state from ready to configuring, re-configure
                    this.Status = AutomationStatuses.Configuring;
                    return this.Status;
                }

                // the processor can only be run to start processing when it reaches ready status
                throw new InvalidOperationException(string.Format("{0} cannot run because it is not Ready (current Status: {1}).", this.Name, this.Status));
            }

            // This assignment starts processing through the state engine.
            this.Status = AutomationStatuses.Processing;

            return this.Status;
        }

        /**
         * Must be called to run the processor after the Constructor of the concrete processor object is done.  Used to set Processor Options.
         * This is required to start the AutoRun process and send the processor on its way to being run after its created.  This way, we don't need to pass a huge class full of every possible option.
         */
        public async Task<AutomationStatuses> RunProcessorAsync()
        {
            ClassLogger.Trace("{0} AutomationProcessor.RunProcessorAsync() reached.", this.Name);

            // For a manual processor this starts processing; for an AutoRun processor it only
            // returns the Status.
            this.StartProcessor();

            if (this.Status != AutomationStatuses.Processing)
            {
                // An AutoRun processor that has not initialized is initialized here and then runs
                // on by itself. Every other case that is not Processing returns the Status at
                // once.
                if (this.AutoRun && !this.HasInitialized)
                {
                    if (this.Status == AutomationStatuses.Configuring)
                    {
                        ClassLogger.Warn("{0} is AutoRunning but has not yet Initialized.  Attempting initialization...", this.Name);
                    }

                    await this.RunInitalizerAsync();
                }
                else
                {
                    // status is configuring or completed, no need to re-run processor, just return it as is
                    return this.Status;
                }

                // The init signal completes while Ready is being handled, before that step moves
                // on to Processing, so Ready is accepted here. Configuring, Failed, Canceled or
                // Halted return at once.
                if (this.Status != AutomationStatuses.Ready && this.Status != AutomationStatuses.Processing)
                {
                    ClassLogger.Error("{0} cannot AutoRun because Initialization failed or manual Configuration is required.", this.Name);
                    return this.Status;
                }
            }

            try
            {
                // Waits until a terminal step sets HasFinished; the final Status is returned.
                await this._signalHasFinished.Task;
            }
            catch (OperationCanceledException ex)
            {
                ClassLogger.Trace(ex);
                ClassLogger.Debug("{0} Cancellation Request Received.", this.Name);
            }

            return this.Status;
        }

        // if this returns Processing, the concrete processor is processing asnycronously
        private async Task<AutomationStatuses> HandleProcessorProcessing()
        {
            ClassLogger.Trace("{0} AutomationProcessor.HandleProcessorProcessing() reached.", this.Name);

            if (this.Status != AutomationStatuses.Processing)
            {
                throw new InvalidOperationException(string.Format("Processor {0} error. HandleProcessorProcessing can only be called when Status is Processing (current Status: {1}).", this.Name, this.Status));
            }

            try
            {
                // A cancellation thrown from Process reaches this catch and becomes Canceled.
                return await this.RunProcessor(this.CancelToken);
            }
            catch (OperationCanceledException)
            {
                ClassLogger.Debug("{0} OperationCanceledException handled.", this.Name);
                return AutomationStatuses.Canceled;
            }
        }

        // message handling will be done in concrete class since the progress, etc. has to be bubbled up
        protected abstract Task<IAutomationProcessorResult<object>> Process(CancellationToken cancellationToken);

        // handles the processing task, raised by the StartProcessor command
        private async Task<AutomationStatuses> RunProcessor(CancellationToken cancelToken)
        {
            ClassLogger.Trace("{0} AutomationProcessor.RunProcessor() reached.", this.Name);
            // Running requires both completed initialization and Processing status.
            if (!this.HasInitialized || this.Status != AutomationStatuses.Processing)
            {
                throw new InvalidOperationException(string.Format("{0} is unable to run because it is not in the right state (current Status: {1}).", this.Name, this.Status));
            }

            AutomationStatuses runResult;

            try
            {
                // wait for the processing to end
                var result = await this.Process(cancelToken);
                // The raw result is checked, and possibly rewritten to Failed, before its Status
                // and message are applied.
                var validatedResult = await this.ValidateProcessorResult(result);
                runResult = this.ApplyProcessorResult(validatedResult);
            }
            catch (Exception ex) when (!(ex is OperationCanceledException))
            {
                ClassLogger.Error("Processing Error: {0}: {1}", ex.GetType(), ex.Message);
                ClassLogger.Debug(ex);
                // Any other exception from Process or validation halts the processor. A
                // cancellation goes on to HandleProcessorProcessing, which turns it into Canceled.
                runResult = AutomationStatuses.Halted;
            }

            // The returned status becomes Status through ProcessStatus; for example, Completed
            // leads on to HandleProcessorCompletion.
            return runResult;
        }

        /// <summary>
        /// Normalizes the result. Null becomes a new Failed result, and any status other than
        /// Completed passes through unchanged. A Completed result without a ResultProduct is turned
        /// into Failed, with its message replaced.
        /// </summary>
        protected virtual async Task<IAutomationProcessorResult<object>> ValidateProcessorResult(IAutomationProcessorResult<object> processorResult)
        {
            ClassLogger.Trace("{0} AutomationProcessor.ValidateProcessorResult() reached.", this.Name);

            // if the result is null, create a failure message
            if (processorResult == null)
            {
                processorResult = new AutomationProcessorResult<object>
                {
                    StatusMessage = "Failed because it returned an empty result.",
                    Status = AutomationStatuses.Failed
                };

                ClassLogger.Error("{0} {1}", this.Name, processorResult.StatusMessage);
                return await Task.FromResult(processorResult);
            }

            // if the result is failed or halted, don't continue to process.
            if (processorResult.Status != AutomationStatuses.Completed)
            {
                return await Task.FromResult(processorResult);
            }

            // make sure there's a product
            if (processorResult.ResultProduct == null)
            {
                // The original message is logged before it is overwritten.
                if (!String.IsNullOrEmpty(processorResult.StatusMessage))
                {
                    ClassLogger.Warn("{0} Original Result Status Message: {1}", this.Name, processorResult.StatusMessage);
                }

                processorResult.StatusMessage = "Failed because it did not return a result product.";
                ClassLogger.Error("{0} {1}", this.Name, processorResult.StatusMessage);
                processorResult.Status = AutomationStatuses.Failed;

                return await Task.FromResult(processorResult);
            }

            // all else success
            return await Task.FromResult(processorResult);
        }

        protected virtual AutomationStatuses ApplyProcessorResult(IAutomationProcessorResult<object> processorResult)
        {
            ClassLogger.Trace("{0} AutomationProcessor.ApplyProcessorResult() reached.", this.Name);
            // Copying the message raises the StatusMessage event, so HandleStatusMessage logs it
            // at the level of the Status it reads after yielding.
            this.StatusMessage = processorResult.StatusMessage;
            return processorResult.Status;
        }

        /// <summary>
        /// Each terminal handler runs after HasFinished is set; the status it returns is assigned
        /// back to Status.
        /// </summary>
        protected abstract Task<AutomationStatuses> HandleProcessorFailure();

        protected abstract Task<AutomationStatuses> HandleProcessorCancellation();

        protected abstract Task<AutomationStatuses> HandleProcessorCompletion();

        public CancellationToken CancelToken
        {
            get
            {
                return this._cancelToken;
            }

            set
            {
                // Assigning a token raises the event that starts WatchForCancellation for it.
                this.SetProperty(ref this._cancelToken, value);
            }
        }
        #endregion

        /// <summary>
        /// The order matters, because the code compares statuses with &lt; and &gt;. The negative
        /// values are terminal outcomes, and Completed is the only status above Processing.
        /// </summary>
        public enum AutomationStatuses
        {
            Halted = -3,
            Failed = -2,
            Canceled = -1,
            Created = 0,
            Initializing,
            Configuring,
            Ready,
            Processing,
            Completed
        }
    }
}
