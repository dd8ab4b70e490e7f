using prirenix.Common.Annotations;

namespace prirenix.Common.LegacyOptions
{
    /// <summary>
    /// A set of options for application definition.
    /// </summary>
    [PublicAPI]
    public interface IOptions : IOptionSet
    {
        /// <summary>
        /// Gets or sets the auto run options.
        /// </summary>
        IAutoRunOptions AutoRunOptions { get; set; }

        /// <summary>
        /// Gets or sets the logger options.
        /// </summary>
        ILoggerOptions LoggerOptions { get; set; }

        /// <summary>
        /// Gets or sets the storage options.
        /// </summary>
        IStorageOptions StorageOptions { get; set; }
    }
}
