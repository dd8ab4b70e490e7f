/*
 * Runs the MCcl launcher as a process and round-trips MCclOptions through the folder they are
 * saved to.
 */
using System.IO;
using MCcl;
using prirenix.Common.Utilities;
using Xunit;

namespace prirenix.Tests
{
    public class MCclTests
    {
        [Fact]
        public void AVersionAndExtraArgumentsReachTheLauncherWithSpacedArgumentsQuoted()
        {
            // The version picks the launched executable. The quoted "two words" must reach it
            // still quoted, while /MediaServer passes through unchanged.
            var run = new ProgramRun().Run("MCcl/bin/Debug/net48/MCcl.exe", "--version=28", "/MediaServer", "\"two words\"");

            Assert.Equal(0, run.ExitCode);
            Assert.Contains("MC28.exe received: /MediaServer \"two words\"", run.Output);
        }

        [Fact]
        public void SavedOptionsLoadBackAndAnUnreadableFileGivesNewOptions()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
            try
            {
                var options = new MCclOptions { WorkDirectory = new WorkingDirectory { Info = folder }, CurrentVersion = 28 };
                // Zero is not accepted as a version.
                Assert.False(options.ValidateVersion(0));
                options.Save();

                Assert.Equal(28, MCclOptions.SafeLoadMCclOptions(folder).CurrentVersion);

                // A file that holds no options makes SafeLoadMCclOptions return new options, whose
                // CurrentVersion is 0.
                File.WriteAllText(Path.Combine(folder.FullName, "MCclOptions.dat"), "not options");
                Assert.Equal(0, MCclOptions.SafeLoadMCclOptions(folder).CurrentVersion);
            }
            finally
            {
                folder.Delete(true);
            }
        }
    }
}
