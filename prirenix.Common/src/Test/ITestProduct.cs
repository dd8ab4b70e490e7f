using prirenix.Common.Annotations;

namespace prirenix.Common.Test
{
    /// <summary>
    /// This interface describes the requirements for a object produced in the context of the Automation Flow process.
    /// </summary>
    /// <typeparam name="TProduct">The class of the product.</typeparam>
    [UsedImplicitly]
    public interface ITestProduct<out TProduct> where TProduct : class
    {
        /// <summary>
        /// Gets the product.
        /// </summary>
        [UsedImplicitly]
        TProduct Product { get; }

        /// <summary>
        /// Gets the product method.
        /// </summary>
        [UsedImplicitly]
        bool ProductMethod();
    }
}
