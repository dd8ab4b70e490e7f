/*
 * Runs a one-time import of a registry file for the current user and returns an ExitTypes value as
 * the process exit code. Main upgrades stored settings and sets up logging, then RunProgram
 * cancels if the persisted SettingsApplied flag is set; otherwise it parses the command line,
 * resolves and checks the .reg file, imports it and sets that flag on success. Every failure
 * inside RunProgram, including an unhandled exception, pauses on a console prompt before returning
 * Failed. State is shared through static properties and Properties.Settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using prirenix.Common.LegacyOptions;
using prirenix.Common.Logging;
using prirenix.Common.Utilities;
using NDesk.Options;
using Mono.Options;

namespace ImportRegFirstRun {
    internal class Program {
        private static GlobalOptions _options;
        /// <summary>
        /// Created on first read, so a read never returns null; assigning null makes the next read
        /// build a fresh GlobalOptions.
        /// </summary>
        internal static GlobalOptions Options {
            get {
                if (_options == null) {
                    _options = new GlobalOptions();
                }

                return _options;
            }
            set { _options = value; }
        }

        /// <summary>
        /// Holds the result of the run; Main returns it cast to int.
        /// </summary>
        internal static ExitTypes ExitType { get; set; }

        /// <summary>
        /// Set only by the file option when its value is non-empty; null or empty means
        /// GetRegFileName falls back to Settings.reg.
        /// </summary>
        private static string RegFileName { get; set; }

        /// <summary>
        /// These numbers are the process exit codes, so changing them changes what a calling script
        /// sees.
        /// </summary>
        internal enum ExitTypes {
            Normal = 0,
            Cancelled = 1,
            Failed = 2
        }

        /// <summary>
        /// UpdateSettings runs first so that InitializeLog reads the upgraded FirstRunCompleted
        /// value; both calls sit outside the try, so an exception in them skips the handler and the
        /// pause.
        /// </summary>
        private static int Main(string[] args) {
            // Upgrade settings from previous version
            UpdateSettings();
            InitializeLog();

            try {
                ExitType = RunProgram(args);
                return ((int) ExitType);
            } catch (Exception e) {
                SimpleLogger.Instance.Fatal("Unhandled Exception:");
                SimpleLogger.Instance.Fatal(e);
                SimpleLogger.Instance.BlankLine();
                ExitType = ExitTypes.Failed;
                PauseForFatalError();
                return ((int) ExitType);
            }
        }
        private static void InitializeLog() {
            // Defaults are saved and the flag persisted at once, so the defaults are applied only
            // on the first run.
            if (Properties.Settings.Default.FirstRunCompleted == false) {
                // There is no existing log options data on first-run, so we have to set some initial defaults
                Options.LoggerOptions.LoadSettings(new LoggerOptions {
                    RotateLog = true,
                    DeleteOldLogs = true,
                    SaveLog = true
                });
                Options.LoggerOptions.SaveSettings();
                Properties.Settings.Default.FirstRunCompleted = true;
                Properties.Settings.Default.Save();
            } else {
                Options.LoggerOptions.LoadSettings();
            }

            // Runs after either branch, so both settings stores are saved again on every run.
            Options.LoggerOptions.SetupFileLogger();
            Options.LoggerOptions.SaveSettings();
            Properties.Settings.Default.Save();

            SimpleLogTarget logger = new SimpleConsoleLogger();
            logger.ActivateLogger();
            SimpleLogger.Instance.HelloMessage(AppInfo.AppNameText);
        }
        private static void UpdateSettings() {
            // After one upgrade the flag is cleared and saved, so later runs skip Upgrade.
            if (Properties.Settings.Default.UpdateSettings == false) {
                // Do not upgrade settings
                return;
            }

            Properties.Settings.Default.Upgrade();
            Properties.Settings.Default.UpdateSettings = false;
            Properties.Settings.Default.Save();
        }
        private static ExitTypes RunProgram(string[] args) {
            // Only RecordSuccess sets this flag, so after one successful import every later run
            // returns exit code 1 without reading the command line.
            if (Properties.Settings.Default.SettingsApplied) {
                SimpleLogger.Instance.Info("Operation cancelled: Settings have already been applied.");
                return ExitTypes.Cancelled;
            }

            if (!ParseCommandLine()) {
                PauseForFatalError();
                return ExitTypes.Failed;
            }

            var regFilename = GetRegFileName();
            if (!ValidateRegFile(regFilename)) {
                PauseForFatalError();
                return ExitTypes.Failed;
            }

            // On failure SettingsApplied stays false, so the next run tries the import again.
            if (ImportRegFile(regFilename)) {
                RecordSuccess();
                return ExitTypes.Normal;
            }

            PauseForFatalError();
            return ExitTypes.Failed;
        }
        /// <summary>
        /// Returns true when parsing succeeds or no arguments exist, false on a parse error or
        /// unrecognized arguments, and ends the process for help. It reads
        /// Environment.GetCommandLineArgs rather than Main's args; its first element is the program
        /// path, which is removed, so "app.exe --file=C:\x.reg" leaves just "--file=C:\x.reg" to
        /// parse.
        /// </summary>
        private static bool ParseCommandLine() {
            bool showHelp = false;
            var options = new OptionSet {
                {"f|file=", "the path to the Reg {FILE} to import.", v => {
                    if (!string.IsNullOrEmpty(v)) {
                        RegFileName = v;
                    }
                }},
                {"h|help",  "show this message and exit",
                    v => showHelp = (v != null) }
            };

            List<string> extra;

            List<string> args = Environment.GetCommandLineArgs().ToList();
            if (args.Count > 0) {
                args.RemoveAt(0);
                if (args.Count == 0) {
                    // No actual arguments were passed, so return success with no arguments.
                    return true;
                }
            }

            try {
                extra = options.Parse(args);
            } catch (OptionException e) {
                SimpleLogger.Instance.Fatal(string.Format("Error Parsing Command Line (Message: {0})", e.Message));
                SimpleLogger.Instance.Fatal("Details:");
                SimpleLogger.Instance.Fatal(e);
                return false;
            }

            if (showHelp) {
                ShowHelp(options);
                // Exits with the Cancelled code and skips the rest of the run and the Main
                // handler.
                Environment.Exit((int) ExitTypes.Cancelled);
            }

            // Arguments the OptionSet did not match come back here; a bare path such as "C:\x.reg"
            // given without --file lands here and fails the run.
            if (extra != null && extra.Count > 0) {
                SimpleLogger.Instance.Fatal("Unrecognized command line options provided:");
                foreach (string s in extra) {
                    SimpleLogger.Instance.Fatal(string.Format("  {0}", s));
                }

                return false;
            }

            return true;
        }
        /// <summary>
        /// Blocks on Console.ReadKey, so the process exit in ParseCommandLine waits for a key
        /// press.
        /// </summary>
        private static void ShowHelp(OptionSet optionSet) {
            SimpleLogger.Instance.Info("Showing Help.");
            Console.WriteLine();
            Console.WriteLine("Usage: --file=\"C:\\Path\\to\\Reg File\"");
            Console.WriteLine("If this is the first time this user has run this applet, then it runs");
            Console.WriteLine("reg.exe IMPORT on the file provided. Otherwise, it does nothing and exits.");
            Console.WriteLine();
            Console.WriteLine("If the --file option is omitted, uses Settings.reg in the application");
            Console.WriteLine("installation directory.");
            Console.WriteLine();
            Console.WriteLine("Options:");
            optionSet.WriteOptionDescriptions(Console.Out);
            Console.WriteLine();
            Console.WriteLine("Press any key to exit.");
            Console.ReadKey();
        }

        /// <summary>
        /// With no file option the path is the executing assembly's directory plus Settings.reg, so
        /// an exe in C:\App gives C:\App\Settings.reg.
        /// </summary>
        private static string GetRegFileName() {
            if (string.IsNullOrEmpty(RegFileName)) {
                string installPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                if (string.IsNullOrEmpty(installPath)) {
                    throw new InvalidOperationException("Unable to determine this application's own location.");
                }

                return Path.Combine(installPath, "Settings.reg");
            }

            return RegFileName;
        }
        /// <summary>
        /// Checks readability first, then only the extension; the file's contents are not inspected
        /// here.
        /// </summary>
        private static bool ValidateRegFile(string filename) {
            if (!FilesystemUtilities.IsFileReadable(filename)) {
                return false;
            }

            // The extension is compared without regard to case, so "Settings.REG" is accepted.
            if (!string.Equals(Path.GetExtension(filename), ".reg", StringComparison.OrdinalIgnoreCase)) {
                SimpleLogger.Instance.Fatal(string.Format("The filename provided is not a Reg file: {0}", Path.GetFileName(filename)));
                return false;
            }

            return true;
        }
        /// <summary>
        /// Blocks until a key is pressed, so the failed exit code is returned only afterwards.
        /// </summary>
        private static void PauseForFatalError() {
            SimpleLogger.Instance.BlankLine();
            Console.WriteLine();
            SimpleLogger.Instance.Fatal("Unable to apply Registry Settings!");
            SimpleLogger.Instance.Info("Please report this issue to your system administrator.");
            SimpleLogger.Instance.HorizontalRule();
            Console.WriteLine("Press any key to continue.");
            Console.ReadKey();
        }
        private static bool ImportRegFile(string regFileName) {
            return WindowsRegistryUtilities.ImportRegFile(regFileName);
        }
        /// <summary>
        /// Persisting SettingsApplied is what makes every later run return Cancelled.
        /// </summary>
        private static void RecordSuccess() {
            SimpleLogger.Instance.Info("Settings successfully applied.");
            Properties.Settings.Default.SettingsApplied = true;
            Properties.Settings.Default.Save();
        }
    }
}
