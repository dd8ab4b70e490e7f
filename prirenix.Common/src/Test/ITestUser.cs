using prirenix.Common.Annotations;

namespace prirenix.Common.Test
{
    /// <summary>
    /// This interface defines a implementer's requirements when using the associated <see cref="ITestProduct"/> implementer(s).
    /// </summary>
    /// <typeparam name="TProduct">The type of the product.</typeparam>
    [UsedImplicitly]
    public interface ITestUser<TProduct> where TProduct : class
    {
        /// <summary>
        /// Gets or sets the source.
        /// </summary>
        [UsedImplicitly]
        ITestProduct<TProduct> Source { get; set; }

        /// <summary>
        /// Gets or sets the result.
        /// </summary>
        [UsedImplicitly]
        ITestProduct<TProduct> Result { get; set; }
    }
}
