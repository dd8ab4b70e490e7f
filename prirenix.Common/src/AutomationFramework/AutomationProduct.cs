/*
 * Wraps an object produced by an automation step, here a FileInfo, together with the processor
 * that created it and that processor's options, and keeps a deep-cloned snapshot of the first
 * options assigned. Exists and ReasonExistsFailed work as a pair: Exists reports whether the
 * product is present and records why not, and reading ReasonExistsFailed re-runs Exists so the
 * reason matches the current state. FileProduct can only be built through its static factory,
 * which requires a processor with non-null Options, and CloneProduct uses the same factory to bind
 * the same FileInfo to another processor.
 */
using System;
using System.IO;

using NLog;

using prirenix.Common.Utilities;

namespace prirenix.Common.AutomationFramework
{
    public abstract class AutomationProduct<TProduct> : IAutomationProduct<TProduct>
        where TProduct : class
    {
        #region Product Property

        private TProduct _product;
        public virtual TProduct Product
        {
            get { return _product; }
            protected set
            {
                if (value == null)
                {
                    _product = default(TProduct);
                    return;
                }

                _product = value;
            }
        }

        #endregion

        #region Options Property

        private IAutomationOptions _options;

        public IAutomationOptions Options
        {
            get { return _options; }

            // The first value ever assigned is also snapshotted into OriginalOptions; later
            // assignments change only Options.
            protected set
            {
                //Preserve the Job Options for cloning
                if (OriginalOptions == null)
                    OriginalOptions = value;

                _options = value;
            }
        }

        private IAutomationOptions _originalOptions;

        public IAutomationOptions OriginalOptions
        {
            get { return _originalOptions; }
            // Stores a deep clone, and only on the first call, so later changes to the assigned
            // options object do not reach the snapshot.
            private set
            {
                if (_originalOptions == null)
                    _originalOptions = value.DeepClone();
            }
        }

        #endregion

        public IAutomationProcessor CreatorProcessor { get; protected set; }

        /// <summary>
        /// The base check only tests that Product was set, and records a reason when it was not;
        /// FileProduct adds a disk check on top.
        /// </summary>
        public virtual bool Exists()
        {
            if (Product != null)
                return true;
            ReasonExistsFailed = "It has not been set.";
            return false;
        }

        #region ReasonExists Property

        private string _reasonExistsFailed;

        public string ReasonExistsFailed
        {
            // Reading this re-runs the virtual Exists, which refreshes the stored reason on
            // failure; on success, or when no reason was ever stored, it returns an empty string
            // instead of a stale reason.
            get
            {
                if (Exists() || _reasonExistsFailed == null)
                    _reasonExistsFailed = string.Empty;
                return _reasonExistsFailed;
            }
            protected set { _reasonExistsFailed = value; }
        }

        #endregion

        public abstract IAutomationProduct<TProduct> CloneProduct(IAutomationProcessor processor);
    }

    public class FileProduct : AutomationProduct<FileInfo>
    {
        /// <summary>
        /// Private, so FileProduct instances are only made through GetAutomationFileProduct.
        /// </summary>
        private FileProduct()
        { }

        public override bool Exists()
        {
            if (!base.Exists())
                return false;

            // Asks the file system by path on every call instead of relying on the FileInfo's
            // cached Exists value.
            if (!File.Exists(Product.FullName))
            {
                ReasonExistsFailed = "The file does not exist on disk.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// The clone keeps the same FileInfo but takes the given processor as creator, along with
        /// that processor's Options, which also become the clone's OriginalOptions snapshot.
        /// </summary>
        public override IAutomationProduct<FileInfo> CloneProduct(IAutomationProcessor processor)
        {
            return GetAutomationFileProduct(processor, this);
        }

        /// <summary>
        /// Throws ArgumentNullException unless the processor and its Options are both non-null,
        /// with a message naming which one was missing; a null product is allowed and gives a
        /// product whose Exists is false.
        /// </summary>
        protected internal static FileProduct GetAutomationFileProduct(IAutomationProcessor creatorProcessor, FileInfo product = null)
        {
            if (creatorProcessor != null && creatorProcessor.Options != null)
            {
                return new FileProduct
                { CreatorProcessor = creatorProcessor, Product = product, Options = creatorProcessor.Options };
            }
            if (creatorProcessor == null)
                throw new ArgumentNullException("creatorProcessor", "The Creator Processor cannot be null.");
            else
                throw new ArgumentNullException("creatorProcessor", "The Creator Processor's Options Property cannot be null.");
        }

        /// <summary>
        /// Reads originalProduct.Product directly, so originalProduct must not be null.
        /// </summary>
        protected internal static FileProduct GetAutomationFileProduct(IAutomationProcessor creatorProcessor, FileProduct originalProduct)
        {
            return GetAutomationFileProduct(creatorProcessor, originalProduct.Product);
        }
    }
}
