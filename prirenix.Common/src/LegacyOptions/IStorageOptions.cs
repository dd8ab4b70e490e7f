using System.ComponentModel;
using prirenix.Common.Annotations;
using prirenix.Common.Utilities;

namespace prirenix.Common.LegacyOptions
{
    /// <summary>
    /// Options that manage how storage in the application (e.g. local config files) should be handled.
    /// </summary>
    [PublicAPI]
    public interface IStorageOptions : IOptionSet, IOptionCore, INotifyPropertyChanged
    {
        /// <summary>
        /// Gets or sets the application's working directory info.  This is a convienence implementation which simply
        /// calls that Working Directory info used in <see cref="WorkingDirectory" />.
        /// </summary>
        WorkingDirectory WorkDirectory { get; set; }
    }
}
