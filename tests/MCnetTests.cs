/*
 * Covers MCnet without a running host. It runs the example program as a process, checks
 * FileRemover's flags, and feeds MCCore's static helpers the nested in-memory Files and File
 * classes, which implement the MediaCenter interfaces.
 */
using System.Collections.Generic;
using System.Linq;
using MCnet;
using MCnet.Legacy;
using MediaCenter;
using Xunit;

namespace prirenix.Tests
{
    public class MCnetTests
    {
        [Fact]
        public void TheExampleReachesMCComConnectorAndStopsAtMonosMissingCom()
        {
            // Mono's Marshal.GetActiveObject throws NotImplementedException, so the run must log
            // the connection attempt and end with exit code 1, showing that exception from
            // MCComConnector.GetRunningMC.
            var run = new ProgramRun().Run("examples/MCnetExample/bin/Debug/net48/MCnetExample.exe", "\"Smartlists\\Old Files\"", "--delete-from-disk");

            Assert.Equal(1, run.ExitCode);
            Assert.Contains("Attempting to connect to running instance of MC.", run.Output);
            Assert.Contains("System.NotImplementedException", run.Output);
            Assert.Contains("MCnet.COM.MCComConnector.GetRunningMC", run.Output);
        }

        [Fact]
        public void TurningDiskDeletionOffKeepsRemovingFilesThatExist()
        {
            // The initializer sets DeleteFilesFromDisk after RemoveFilesThatExist, and that later
            // assignment must not turn RemoveFilesThatExist off.
            var remover = new FileRemover { RemoveFilesThatExist = true, DeleteFilesFromDisk = false };

            Assert.True(remover.RemoveFilesThatExist);
        }

        [Fact]
        public void GetMCFileListReturnsEveryFileInOrder()
        {
            var files = new Files("a.mkv", "b.mkv", "c.mkv");

            var list = MCCore.GetMCFileList(files);

            Assert.Equal(new[] { "a.mkv", "b.mkv", "c.mkv" }, list.Select(file => file.GetAvailableFilename()));
        }

        [Fact]
        public void OnlyUncPathsAndNonFileAddressesAreNetworkLibraries()
        {
            // UNC paths and http addresses count as network; Windows drive paths and Unix absolute
            // paths do not.
            Assert.True(MCCore.IsNetworkPath(@"\\server\share\Library"));
            Assert.True(MCCore.IsNetworkPath("http://host:52199/"));
            Assert.False(MCCore.IsNetworkPath(@"C:\Users\me\Library"));
            Assert.False(MCCore.IsNetworkPath("/home/me/Library"));
        }

        private class Files : IMJFilesAutomation
        {
            private readonly List<string> _names;

            public Files(params string[] names)
            {
                _names = names.ToList();
            }

            public int GetNumberFiles() => _names.Count;

            /// <summary>
            /// Each call makes a new File for the name at that index.
            /// </summary>
            public IMJFileAutomation GetFile(int index) => new File(_names[index]);
        }

        /// <summary>
        /// Inside MCnetTests, File refers to this nested class.
        /// </summary>
        private class File : IMJFileAutomation
        {
            private readonly string _name;

            public File(string name)
            {
                _name = name;
            }

            public string GetAvailableFilename() => _name;

            public bool SilentDeleteFile() => true;
        }
    }
}
