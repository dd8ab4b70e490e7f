using System;
using System.Collections.Generic;

namespace prirenix.Common.AutomationFramework
{
    /// <summary>
    /// A product that is a list of other products.
    /// </summary>
    public class ListProduct<TProduct> : AutomationProduct<IList<TProduct>>, IListProduct<TProduct>
    {
        /// <summary>
        /// Instances are made only through GetAutomationListProduct, which requires a creator with
        /// options.
        /// </summary>
        private ListProduct()
        { }

        public IList<TProduct> Items
        {
            get { return Product; }
        }

        /// <summary>
        /// The clone shares the same list but takes the new processor as creator and uses that
        /// processor's Options.
        /// </summary>
        public override IAutomationProduct<IList<TProduct>> CloneProduct(IAutomationProcessor processor)
        {
            return GetAutomationListProduct(processor, Product);
        }

        protected internal static ListProduct<TProduct> GetAutomationListProduct(IAutomationProcessor creatorProcessor, IList<TProduct> list = null)
        {
            if (creatorProcessor != null && creatorProcessor.Options != null)
            {
                return new ListProduct<TProduct>
                { CreatorProcessor = creatorProcessor, Product = list, Options = creatorProcessor.Options };
            }
            if (creatorProcessor == null)
                throw new ArgumentNullException("creatorProcessor", "The Creator Processor cannot be null.");
            else
                throw new ArgumentNullException("creatorProcessor", "The Creator Processor's Options Property cannot be null.");
        }
    }
}
