using System.Collections.Generic;
using prirenix.Common.Annotations;

namespace prirenix.Common.AutomationFramework
{
    /// <summary>
    /// This interface defines the requirements of a product that is a list of something
    /// </summary>
    /// <typeparam name="TAutomationProduct">The product type to pass along.</typeparam>
    [UsedImplicitly]
    public interface IListProduct<TAutomationProduct> : IAutomationProduct<IList<TAutomationProduct>>
    {
        /// <summary>
        /// Gets the product.
        /// </summary>
        [UsedImplicitly]
        IList<TAutomationProduct> Items { get; }
    }
}
