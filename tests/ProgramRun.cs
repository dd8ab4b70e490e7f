/*
 * Runs a built program of the repository under mono in a separate environment and records its exit
 * code and output. Root is found once per test process, and each instance creates its own Home
 * folder, which every Run on that instance reuses.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace prirenix.Tests
{
    /// <summary>
    /// Starts a built program of this tree under mono as a new user: HOME is a new temporary folder
    /// and stubs/path comes first on PATH.
    /// </summary>
    internal sealed class ProgramRun
    {
        public static readonly string Root = FindRoot();

        public readonly string Home = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        public int ExitCode { get; private set; }

        public string Output { get; private set; }

        public ProgramRun Run(string program, params string[] args)
        {
            // Only the program path is quoted; the arguments are joined with single spaces, so a
            // caller must quote any argument that contains spaces.
            var startInfo = new ProcessStartInfo("mono")
            {
                Arguments = "\"" + Path.Combine(Root, program) + "\" " + string.Join(" ", args),
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            startInfo.EnvironmentVariables["HOME"] = Home;
            // With these unset, programs that follow the XDG base-directory rules fall back to
            // folders under the new HOME.
            startInfo.EnvironmentVariables.Remove("XDG_CONFIG_HOME");
            startInfo.EnvironmentVariables.Remove("XDG_DATA_HOME");
            // Putting the stubs folder first makes commands of the same name resolve to the stubs;
            // the ':' separator follows the Unix PATH format.
            startInfo.EnvironmentVariables["PATH"] = Path.Combine(Root, "stubs", "path") + ":" + Environment.GetEnvironmentVariable("PATH");

            using (var process = Process.Start(startInfo))
            {
                // Closing stdin gives the program end-of-input at once instead of leaving it
                // waiting for input.
                process.StandardInput.Close();
                // Stderr is drained in the background while stdout is read, so neither pipe can
                // fill up and block the program; Output holds all of stdout followed by all of
                // stderr, not interleaved.
                var error = process.StandardError.ReadToEndAsync();
                Output = process.StandardOutput.ReadToEnd() + error.Result;
                if (!process.WaitForExit(60000))
                    process.Kill();
                ExitCode = process.ExitCode;
            }

            // Returning the instance lets a caller chain a run with a read of Output or ExitCode.
            return this;
        }

        private static string FindRoot()
        {
            var directory = new FileInfo(typeof(ProgramRun).Assembly.Location).Directory;
            // Walks up from the test assembly's folder until it reaches the folder that holds
            // prirenix.slnx.
            while (!File.Exists(Path.Combine(directory.FullName, "prirenix.slnx")))
                directory = directory.Parent;
            return directory.FullName;
        }
    }
}
