using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using prirenix.Common.Annotations;

namespace prirenix.Common.Utilities
{
    /// <summary>
    /// Represents the application's working directory.
    /// </summary>
    [PublicAPI]
    [Serializable]
    public class WorkingDirectory : INotifyPropertyChanged
    {
        private DirectoryInfo _info;
        private string _topLevelWorkingFolderName;
        private bool _workingWithExe;

        /// <summary>
        /// Gets or sets the directory and path to use as the working directory.
        /// </summary>
        /// <value>
        /// The directory's path.
        /// </value>
        [NotNull]
        public DirectoryInfo Info
        {
            get
            {
                if (_info != null)
                {
                    // A resolved folder is cached and is only rebuilt after Info is set to null,
                    // which both property setters below do.
                    return _info; //If the INFO object is set then we are done
                }

                // The exe folder takes precedence, so TopLevelWorkingFolderName is ignored while
                // this is true.
                if (WorkingWithExe)
                {
                    // CodeBase is a file URI, so its directory is passed through Uri.LocalPath to
                    // get a plain path.
                    var exePath = Path.GetDirectoryName(Assembly.GetEntryAssembly().CodeBase);
                    SetProperty(ref _info, GetWorkingInfo(new Uri(exePath).LocalPath), "Info");
                    return _info;
                }

                string topLevelPath;
                // With no top-level name the path is ApplicationData\App. With "Tools" it is
                // ApplicationData\Tools\App, where App is the entry assembly name.
                if (string.IsNullOrEmpty(TopLevelWorkingFolderName))
                {
                    topLevelPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                }
                else
                {
                    topLevelPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), TopLevelWorkingFolderName);
                }

                var workingPath = Path.Combine(topLevelPath, Assembly.GetEntryAssembly().GetName().Name);
                SetProperty(ref _info, GetWorkingInfo(workingPath), "Info");
                return _info;
            }

            set
            {
                if (value == null)
                {
                    _info = null;
                    // Reading Info here rebuilds the default folder and raises the change event
                    // itself, so this SetProperty finds an equal value and does nothing.
                    SetProperty(ref _info, Info, "Info");
                    return;
                }

                // An assigned folder goes through the same create-and-check as the defaults, so
                // this setter can create directories or throw.
                SetProperty(ref _info, GetWorkingInfo(value.FullName), "Info");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the working directory should be in the same
        /// directory as the application's exe.
        /// </summary>
        /// <value>
        /// <c>true</c> if working with exe; otherwise, <c>false</c>.
        /// </value>
        public bool WorkingWithExe
        {
            get { return _workingWithExe; }
            set
            {
                SetProperty(ref _workingWithExe, value, "WorkingWithExe");
                // Clearing Info forces the next read to recompute the path under the new setting.
                Info = null;
            }
        }

        /// <summary>
        /// Gets or sets the name of the base working folder that is a directory within ApplicaitonData
        /// and is above the application name directory (i.e. The application name directory will be
        /// placed within this directory).  If <c>null</c> then no subdirectory will be used and the
        /// application's name directory will be directly within ApplicationData.
        /// </summary>
        /// <value>
        /// The name of the top level application directory.
        /// </value>
        public string TopLevelWorkingFolderName
        {
            get { return _topLevelWorkingFolderName; }
            set
            {
                SetProperty(ref _topLevelWorkingFolderName, value, "TopLevelWorkingFolderName");
                Info = null;
            }
        }

        private DirectoryInfo GetWorkingInfo([NotNull] string path)
        {
            return GetWorkingInfo(new DirectoryInfo(path));
        }

        private DirectoryInfo GetWorkingInfo([NotNull] DirectoryInfo info)
        {
            // Reading Info can therefore create directories on disk as a side effect.
            if (!info.Exists)
            {
                info.Create();
            }

            if (FilesystemUtilities.IsDirectoryWritable(info))
            {
                return info;
            }

            // Thrown from the getter or the setter of Info when the folder cannot be written.
            throw new InvalidOperationException("The given Working Directory path exists and is not writable: " + info.FullName);
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event if needed.
        /// </summary>
        /// <typeparam name="T">The type of the property being changed</typeparam>
        /// <param name="field">The field to change.</param>
        /// <param name="value">The new value.</param>
        /// <param name="name">The name of the property (uses <see cref="CallerMemberNameAttribute"/>)</param>
        [NotifyPropertyChangedInvocator]
        private void SetProperty<T>(ref T field, T value, [CallerMemberName] string name = "")
        {
            // An equal value changes nothing and raises no event.
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }

            field = value;
            // The handler is copied so an unsubscribe between the null check and the call cannot
            // null it.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
