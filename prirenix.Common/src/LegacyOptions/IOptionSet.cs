using System.ComponentModel;
using prirenix.Common.Annotations;

namespace prirenix.Common.LegacyOptions
{
    /// <summary>
    /// A set of options within a <see cref="IOptions"/> structure.
    /// </summary>
    [PublicAPI]
    public interface IOptionSet : IOptionCore, INotifyPropertyChanged
    {
        /// <summary>
        /// Loads the option set's (and child option set members) settings from file.
        /// </summary>
        void LoadSettings();

        /// <summary>
        /// Saves the option set's (and child option set members) settings to file.
        /// </summary>
        void SaveSettings();
    }
}
