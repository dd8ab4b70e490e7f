using System.ComponentModel;
using prirenix.Common.Annotations;

namespace prirenix.Common.LegacyOptions
{
    /// <summary>
    /// Holds the core option values for any option set.
    /// </summary>
    /// <remarks>Useful for development compatibility with other derived options that alter the full options interace.</remarks>
    public interface IOptionCore : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets or sets a value indicating whether the user has changed this option and it has not been saved.
        /// </summary>
        /// <value><c>true</c> if the configuration has changed; otherwise, <c>false</c>.</value>
        [UsedImplicitly]
        bool ConfigChanged { get; set; }
    }
}
