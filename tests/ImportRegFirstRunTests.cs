/*
 * Runs the ImportRegFirstRun program as a separate process through ProgramRun, each run with its
 * own Home folder. The tests check its exit code and output, plus the registry values and log file
 * it leaves under that Home. Exit code 0 means the settings were applied, 1 means a cancelled or
 * help run, and 2 means a failure.
 */
using System.IO;
using Xunit;

namespace prirenix.Tests
{
    public class ImportRegFirstRunTests
    {
        private const string Program = "ImportRegFirstRun/bin/Debug/net48/ImportRegFirstRun.exe";

        private static string WriteFile(ProgramRun user, string name, string text)
        {
            // Test files go in the run's Home, so each ProgramRun keeps its own inputs.
            var path = Path.Combine(user.Home, name);
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void FirstRunImportsTheRegFileAndTheSecondRunIsCancelled()
        {
            var user = new ProgramRun();
            // A .reg text with one key holding a string value and a dword; the dword's hex
            // 0000002a is checked below as 42.
            var regFile = WriteFile(user, "Demo.reg", "Windows Registry Editor Version 5.00\r\n\r\n[HKEY_CURRENT_USER\\Software\\prirenix\\Demo]\r\n\"Greeting\"=\"hello\"\r\n\"Count\"=dword:0000002a\r\n");

            user.Run(Program, "--file=" + regFile);

            Assert.Equal(0, user.ExitCode);
            Assert.Contains("ImportRegFirstRun (by prirenix) v", user.Output);
            Assert.Contains("Settings successfully applied.", user.Output);
            // Mono keeps the current user's registry as XML files under ~/.mono/registry, and the
            // key path appears here in lower case.
            var values = File.ReadAllText(Path.Combine(user.Home, ".mono/registry/CurrentUser/software/prirenix/demo/values.xml"));
            Assert.Contains("hello", values);
            Assert.Contains("42", values);
            Assert.Contains("Settings successfully applied.", File.ReadAllText(Path.Combine(user.Home, ".config/ImportRegFirstRun/ImportRegFirstRun.log")));

            // Same Home and same file again, so the second run must refuse with exit code 1.
            user.Run(Program, "--file=" + regFile);

            Assert.Equal(1, user.ExitCode);
            Assert.Contains("Operation cancelled: Settings have already been applied.", user.Output);
        }

        [Fact]
        public void BadFilesAndArgumentsFailWithExitCodeTwo()
        {
            var user = new ProgramRun();
            user.Run(Program, "--file=" + WriteFile(user, "Demo.txt", "text"));
            Assert.Equal(2, user.ExitCode);
            Assert.Contains("The filename provided is not a Reg file: Demo.txt", user.Output);
            Assert.Contains("Unable to apply Registry Settings!", user.Output);

            // Each case uses a fresh ProgramRun, so each starts from its own Home.
            user = new ProgramRun();
            user.Run(Program, "--file=" + Path.Combine(user.Home, "Missing.reg"));
            Assert.Equal(2, user.ExitCode);
            Assert.Contains("The file does not exist: ", user.Output);

            user = new ProgramRun();
            user.Run(Program, "--file=" + WriteFile(user, "Broken.reg", "Windows Registry Editor Version 5.00\r\nnot a key\r\n"));
            Assert.Equal(2, user.ExitCode);
            Assert.Contains("Reg.exe returned a non-zero Exit Code: 1", user.Output);

            user = new ProgramRun();
            user.Run(Program, "--unknown");
            Assert.Equal(2, user.ExitCode);
            Assert.Contains("Unrecognized command line options provided:", user.Output);
            Assert.Contains("--unknown", user.Output);
        }

        [Fact]
        public void HelpPrintsTheUsageAndOptionsAndExitsWithOne()
        {
            var user = new ProgramRun().Run(Program, "--help");

            Assert.Equal(1, user.ExitCode);
            Assert.Contains("Usage: --file=", user.Output);
            Assert.Contains("--file=FILE", user.Output);
        }
    }
}
