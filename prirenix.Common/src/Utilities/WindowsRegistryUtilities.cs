using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using prirenix.Common.Annotations;
using NLog;

namespace prirenix.Common.Utilities
{
    /// <summary>
    /// Useful Windows registry functions.
    /// </summary>
    public static class WindowsRegistryUtilities
    {
        private static readonly Logger ClassLogger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Imports the given REG file.
        /// </summary>
        /// <param name="filename">Path to the REG file to import. </param>
        /// <returns>True if the REG file was imported successfully.</returns>
        /// <exception cref="InvalidOperationException">Thrown when the executable Reg.exe did not start.</exception>
        [PublicAPI]
        public static bool ImportRegFile([NotNull] string filename)
        {
            // An unreadable file returns false before reg.exe is started, so a bad path raises no
            // exception.
            if (!FilesystemUtilities.IsFileReadable(filename))
            {
                return false;
            }

            // Reg.exe IMPORT "filename"
            var arguments = string.Format("IMPORT \"{0}\"", filename);

            // The quotes keep a path containing spaces as a single IMPORT argument.
            var startInfo = new ProcessStartInfo { FileName = "reg.exe", Arguments = arguments, WindowStyle = ProcessWindowStyle.Minimized };

            using (var process = Process.Start(startInfo))
            {
                if (process == null)
                {
                    throw new InvalidOperationException("Unable to launch Reg.exe");
                }

                var isExited = process.WaitForExit(60 * 1000); //wait 1 minute for exit
                // HasExited is checked again because the process may end just after the 60 * 1000 ms
                // wait times out.
                if (!isExited && !process.HasExited)
                {
                    process.Kill();
                    ClassLogger.Error("Reg.exe did not exit in the expected amount of time.");
                    return false;
                }

                // Any non-zero exit code counts as a failed import.
                if (process.ExitCode != 0)
                {
                    ClassLogger.Error("Reg.exe returned a non-zero Exit Code: " + process.ExitCode);
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Imports the given REG file.
        /// </summary>
        /// <param name="filename">Path to the REG file to import. </param>
        /// <returns>True if the REG file was imported successfully.</returns>
        /// <exception cref="InvalidOperationException">Thrown when the executable Reg.exe did not start.</exception>
        [PublicAPI]
        public static async Task<bool> ImportRegFileAsync([NotNull] string filename)
        {
            // The blocking wait runs on a pool thread so a Windows Forms caller is not frozen for
            // up to a minute. The InvalidOperationException surfaces through the awaited task.
            return await Task.Run(() => ImportRegFile(filename)).ConfigureAwait(false);
        }
    }
}
