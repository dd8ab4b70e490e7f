using prirenix.Common.Annotations;

namespace prirenix.Common.AutomationFramework
{
    /// <summary>
    /// This interface defines the requirements of a product that is used between automation
    /// processes.
    /// </summary>
    /// <typeparam name="TProduct">The product type to pass along.</typeparam>
    [PublicAPI]
    public interface IAutomationProduct<out TProduct> where TProduct : class
    {
        /// <summary>
        /// Gets the options that were used when this product was originally executed.
        /// </summary>
        [UsedImplicitly]
        IAutomationOptions Options { get; }

        /// <summary>
        /// Gets the original options in case of cloned processes using different options (i.e. see
        /// <see cref="CloneProduct" />).
        /// </summary>
        IAutomationOptions OriginalOptions { get; }

        /// <summary>
        /// Gets the processor that created this product.
        /// </summary>
        IAutomationProcessor CreatorProcessor { get; }

        /// <summary>
        /// Gets the product of a <see cref="IAutomationProcessor" />.
        /// </summary>
        [UsedImplicitly]
        TProduct Product { get; }

        /// <summary>
        /// Test whether the <see cref="Product" /> exists and is ready to use.  If <c>true</c>
        /// then the <see cref="Product" />.
        /// </summary>
        /// <returns><c>true</c> if the product exists, otherwise <c>false</c>.</returns>
        [System.Diagnostics.Contracts.Pure]
        bool Exists();

        /// <summary>
        /// Gets the reason that <see cref="Exists" /> failed.
        /// </summary>
        [System.Diagnostics.Contracts.Pure, NotNull]
        string ReasonExistsFailed { get; }

        /// <summary>
        /// Gets a clone of the product with the same options or a new option and a new processor (i.e.
        /// when the product is being used by multiple processors).
        /// </summary>
        /// <param name="processor">The new processor.</param>
        /// <returns>
        /// A clone of the product.
        /// </returns>
        IAutomationProduct<TProduct> CloneProduct(IAutomationProcessor processor);
    }
}
