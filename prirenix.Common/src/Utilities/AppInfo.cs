using System.Globalization;
using System.Reflection;
using System.Text;

namespace prirenix.Common.Utilities
{
    /// <summary>
    /// The running application's name and version, read from the entry assembly.
    /// </summary>
    public static class AppInfo
    {
        /// <summary>
        /// Gets the entry assembly's name.
        /// </summary>
        public static string AppName
        {
            get { return Assembly.GetEntryAssembly().GetName().Name; }
        }

        /// <summary>
        /// Gets the name, author and version, such as "MyApp (by prirenix) v1.2.3".
        /// </summary>
        public static string AppNameText
        {
            get
            {
                var version = Assembly.GetEntryAssembly().GetName().Version;
                var buf = new StringBuilder();
                buf.Append(AppName);
                buf.Append(" (by prirenix)");
                buf.Append(" v" + version.Major + "." + version.Minor + "." + version.Build.ToString(CultureInfo.InvariantCulture));
                return buf.ToString();
            }
        }
    }
}
