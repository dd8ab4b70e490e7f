using System.ComponentModel;
using prirenix.Common.Annotations;

namespace prirenix.Common.Options
{
    /// <summary>
    /// This option set defines the options used to support an Automation Flow operating in
    /// Auto-Run Mode.
    /// </summary>
    [PublicAPI]
    public interface IAutoRunOptions : IOptionSet, INotifyPropertyChanged
    {
        /// <summary>
        /// Gets or sets a value indicating whether the application should be minimized when running in automation mode.
        /// </summary>
        bool RunMinimized { get; set; }

        /// <summary>
        /// Gets or sets the way to show automation progress.
        /// </summary>
        AutoRunOptions.ShowProgressStyles ShowProgress { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the application should automatically exit when the process is complete.
        /// <list>
        /// <item>If true, the application will close regardless if the user unchecks this setting</item>
        /// <item>If false, the user must check this setting to close the application</item>
        /// </list>
        /// </summary>
        bool AutoExit { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to start automation automatically.
        /// </summary>
        bool AutoRun { get; set; }
    }
}
