using System.ComponentModel;
using prirenix.Common.Annotations;

namespace prirenix.Common.Options
{
    /// <summary>
    /// A set of options within a <see cref="IOptions"/> structure.
    /// </summary>
    [PublicAPI]
    public interface IOptionSet : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets or sets the name of the options set.  This used when the option set is part of a larger
        /// option list by providing a unique identifier (i.e. name).
        /// </summary>
        [UsedImplicitly]
        string Name { get; set; }

        /// <summary>
        /// Gets a value representing the version of the original options used when the options were generated.  This allows
        /// comparison between options.
        /// </summary>
        int OptionsVersion { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the user has changed this option and it has not been saved.
        /// </summary>
        /// <value><c>true</c> if the configuration has changed; otherwise, <c>false</c>.</value>
        [UsedImplicitly]
        bool ConfigChanged { get; set; }
    }
}
