using System;
using System.IO;
using NLog;

namespace prirenix.Common.Utilities
{
    /// <summary>
    /// Checks on files and folders.
    /// </summary>
    public static class FilesystemUtilities
    {
        private static readonly Logger ClassLogger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Returns whether the file exists and can be opened for reading. When it cannot, the reason
        /// is logged.
        /// </summary>
        public static bool IsFileReadable(string filename)
        {
            if (string.IsNullOrEmpty(filename))
            {
                ClassLogger.Error("No filename was provided.");
                return false;
            }

            if (!File.Exists(filename))
            {
                ClassLogger.Error("The file does not exist: {0}", filename);
                return false;
            }

            try
            {
                using (File.OpenRead(filename))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                ClassLogger.Error("The file cannot be read: {0} ({1})", filename, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns whether a file can be created in the folder.
        /// </summary>
        public static bool IsDirectoryWritable(DirectoryInfo directory)
        {
            try
            {
                var probe = Path.Combine(directory.FullName, Path.GetRandomFileName());
                using (new FileStream(probe, FileMode.CreateNew, FileAccess.Write, FileShare.None, 1, FileOptions.DeleteOnClose))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                ClassLogger.Debug("The folder is not writable: {0} ({1})", directory.FullName, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns the extension without its leading dot, such as "mkv" for ".mkv".
        /// </summary>
        public static string FileExtensionWithoutDot(string extension)
        {
            return string.IsNullOrEmpty(extension) ? string.Empty : extension.TrimStart('.');
        }
    }
}
