using NLog;
using System;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace prirenix.Common.AutomationFramework
{
    /// <summary>
    /// Defines the base class for a dependency-driven processor.
    /// The class is typed by TSourceProduct, the type of the Source setting (the incoming product from a previous
    /// processor to be processed into TResultProduct, which is the property's Result.
    /// </summary>
    /// <typeparam name="TSource"></typeparam>
    /// <typeparam name="TResult"></typeparam>
    public abstract class AutomationProcessor<TSource, TResult> : AutomationProcessor
        where TSource : class, IAutomationProduct<object>
        where TResult : class, IAutomationProduct<object>
    {
        #region Fields
        /// <summary>
        /// A Logger object used by our subclasses.
        /// </summary>
        private static readonly Logger ClassLogger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// A backing field for initializing new dependent processors.
        /// </summary>
        private bool _sourceInitializes = true;
        #endregion

        #region Properties
        /// <summary>
        /// The source of the automated work for this processor.
        /// Typically, this processor will take this Product and transform it
        /// to the ResultProduct.
        /// </summary>
        public TSource Source
        {
            get { return _source; }
            set
            {
                // Source is frozen once processing has begun or finished, so a run never sees its
                // input swapped underneath it.
                if (HasFinished || HasStartedProcessing)
                    throw new InvalidOperationException(
                        $"Cannot set Source of Processor {Name} once processing has begun (current Status: {Status}).");

                // Assigning null while Source is already null returns here, so no PropertyChanged
                // is raised and the handler does not run.
                if (value == null && _source == null)
                    return;

                // An invalid value is still stored and announced, but uncloned. The handler then
                // sees ValidateSource fail, so neither ShouldAutoInitialize nor
                // ValidateProcessorReady lets the processor start on it.
                if (RequireSourceExists && !ValidateSource(value))
                {
                    ClassLogger.Warn("{0} Source is required and was set to an invalid value.", Name);

                    if (value == null)
                        StatusMessage = "Source Invalid: The source was unset.";
                    else
                        StatusMessage = $"Source Invalid: {value.ReasonExistsFailed}";

                    SetProperty(ref _source, value, nameof(Source));
                    return;
                }

                // Only a value that passed validation reaches the factory clone, so the processor
                // keeps its own product rather than the caller's instance.
                var source = (TSource)AutomationProductFactory.CloneAutomationProduct(this, value);

                SetProperty(ref _source, source, nameof(Source));
            }
        }
        /// <summary>
        /// A backing field for <see cref="Source"/>.
        /// </summary>
        TSource _source;

        /// <summary>
        /// The resulting output from this processor's job.
        /// </summary>
        public TResult Result
        {
            get { return _result; }
            private set
            {
                // Result can only be assigned while Status is Processing. ApplyProcessorResult
                // must therefore run before the status moves on, or this setter throws.
                if (Status != AutomationStatuses.Processing)
                    throw new InvalidOperationException(
                        $"Cannot assign Result to Processor {Name} because it is not currently Processing (current Status: {Status}).");

                var result = (TResult)AutomationProductFactory.CloneAutomationProduct(this, value);

                SetProperty(ref _result, result, nameof(Result));
            }
        }
        /// <summary>
        /// A backing field for <see cref="Result"/>.
        /// </summary>
        TResult _result;

        /// <summary>
        /// Supports local setting of whether the <see cref="Source"/> should automatically
        /// initialize the processing of this processor.
        /// If set, overrides the default value of true.
        /// </summary>
        [DefaultValue(true)]
        public bool SourceInitializes { get { return _sourceInitializes; } protected set { _sourceInitializes = value; } }
        /// <summary>
        /// Indicates whether the Source must exist before the processor can run.
        /// </summary>
        [DefaultValue(false)]
        public bool RequireSourceExists { get; protected set; }
        /// <summary>
        /// Indicates whether the Result must already exist (often it does not) before
        /// being considered a successful completion of the processor.
        /// </summary>
        [DefaultValue(true)]
        public bool RequireResultExists { get; protected set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="AutomationProcessor"/> class, non-dependent version.
        /// </summary>
        protected AutomationProcessor()
        {
            // The DefaultValue attribute does not set the value, so the default of true is
            // assigned here to match it.
            RequireResultExists = true;

            // The subscription is made in the constructor, so every Source assignment, including
            // the one during creation, reaches the handler.
            PropertyChanged += AutomationProcessor_PropertyChanged;
        }
        #endregion Constructors

        #region AutomationProcessor Events
        /// <summary>
        /// Handles any changes to this processor's properties, and will automatically initialize if Source was set.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        async void AutomationProcessor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            // Only Source changes raised by this instance drive auto-initialization. Other
            // property changes are ignored.
            if ((sender == this) && (e.PropertyName == nameof(Source)))
            {
                // Initialization starts at most once. After HasInitialized is set, later Source
                // changes only re-evaluate status.
                if (!HasInitialized && ShouldAutoInitialize())
                    StartInitializer();

                // This relies on the enum ordering. Only statuses strictly after Configuring and
                // before Completed are re-evaluated, so a created or finished processor is not
                // pushed through ProcessStatus again.
                if ((Status > AutomationStatuses.Configuring) && (Status < AutomationStatuses.Completed))
                    await ProcessStatus();
            }
        }
        #endregion AutomationProcessor Events

        #region AutomationProcessor Methods
        protected override bool ShouldAutoInitialize()
        {
            // Auto-initialization needs SourceInitializes, a fresh Created status and a valid
            // Source, all three together.
            return SourceInitializes && (Status == AutomationStatuses.Created) && ValidateSource(Source);
        }

        /// <summary>
        /// A time-consuming (asynchronous) processing step to create this processor, prepare it for
        /// completing its work.
        /// </summary>
        /// <returns></returns>
        protected override async Task<AutomationStatuses> HandleProcessorCreation()
        {
            ClassLogger.Trace("{0} AutomationFileProcessor.HandleProcessorCreation() reached.", Name);

            // Clearing Source goes through the setter and its guards. If Source is already null,
            // the early return means no change event is raised.
            Source = default(TSource);

            return await base.HandleProcessorCreation();
        }

        /// <summary>
        /// A function to determine whether this object is ready to process (the Status will update automatically).
        /// </summary>
        /// <returns></returns>
        protected override bool ValidateProcessorReady()
        {
            ClassLogger.Trace("{0} AutomationProcessor.ValidateProcessorReady() reached.", Name);

            ClassLogger.Debug("{0} Validating Source...", Name);

            if (!ValidateSource(Source))
            {
                ClassLogger.Debug("{0} Source has not been set or is invalid.", Name);

                return false;
            }

            return base.ValidateProcessorReady();
        }

        /// <summary>
        /// A null source is never valid. Exists() is consulted only when RequireSourceExists is
        /// set.
        /// </summary>
        protected virtual bool ValidateSource(TSource source) => source != null &&
            (!RequireSourceExists || source.Exists());

        /// <summary>
        /// A function to determine whether this object should automatically run when it is ready.
        /// </summary>
        /// <returns></returns>
        protected override bool ShouldAutoRun()
        {
            ClassLogger.Trace("{0} AutomationProcessor<TSourceProduct,TResultProduct>.ShouldAutoRun() reached.", Name);

            // A processor with no Source never auto-runs, whatever the base class decides.
            return Source != null && base.ShouldAutoRun();
        }

        /// <summary>
        /// A function that applies the results of its processing, stored in.
        /// (often Status result in messages and/or updated products).
        /// </summary>
        /// <returns></returns>
        protected override AutomationStatuses ApplyProcessorResult(IAutomationProcessorResult<object> processorResult)
        {
            ClassLogger.Trace("{0} AutomationProcessor<TSourceProduct,TResultProduct>.ApplyProcessorResult() reached.", Name);

            // The cast throws if the result product is not a TResult.
            Result = (TResult)processorResult.ResultProduct;

            return base.ApplyProcessorResult(processorResult);
        }

        protected override async Task<IAutomationProcessorResult<object>> ValidateProcessorResult(IAutomationProcessorResult<object> processorResult)
        {
            ClassLogger.Trace("{0} AutomationProcessor<TSourceProduct,TResultProduct>.ValidateProcessorResult() reached.", Name);

            // The base validation runs first, so its status decides whether the existence check
            // below applies.
            processorResult = await base.ValidateProcessorResult(processorResult).ConfigureAwait(false);

            // Only results reported as Completed are checked. Any other status passes through
            // unchanged.
            if (processorResult.Status == AutomationStatuses.Completed)
                if (RequireResultExists && !processorResult.ResultProduct.Exists())
                {
                    // The original message is logged before it is overwritten, so it is not lost.
                    if (!string.IsNullOrEmpty(processorResult.StatusMessage))
                        ClassLogger.Warn("{0} Original Result Status Message: {1}",
                            Name, processorResult.StatusMessage);

                    processorResult.StatusMessage =
                        $"Failed: {processorResult.ResultProduct.ReasonExistsFailed}";

                    ClassLogger.Error("{0} {1}", Name, processorResult.StatusMessage);

                    // A missing required output downgrades an otherwise completed run to Failed.
                    processorResult.Status = AutomationStatuses.Failed;
                    return await Task.FromResult(processorResult).ConfigureAwait(false);
                }
                else
                    return await Task.FromResult(processorResult).ConfigureAwait(false);
            else
                return await Task.FromResult(processorResult).ConfigureAwait(false);
        }
        #endregion AutomationProcessor Methods
    }

    /// <summary>
    /// Defines the base class for an AutomationProcessor where both of the products
    /// are the same type.
    /// </summary>
    /// <typeparam name="TAutomationProduct"></typeparam>
    public abstract class AutomationProcessor<TAutomationProduct> : AutomationProcessor<TAutomationProduct, TAutomationProduct>
        where TAutomationProduct : class, IAutomationProduct<object>
    {
    }
}
