/*
 * Starts a numbered MC launcher (MC plus a version number, .exe), picking the version and
 * forwarding any arguments MCcl does not recognise. RunProgram loads saved options, then
 * ParseCommandLine sets the static fields _update, _overrideVersion and _launcherArguments. These
 * fields are read afterwards, so parsing must come first. With --update, the version from
 * GetLauncherVersion is stored; otherwise RunLauncher starts the matching executable. Options are
 * then saved and ExitType becomes the exit code, except that help exits the process early.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Collections.Generic;
using NDesk.Options;
using Mono.Options;
using System.IO;
using System.Linq;
using prirenix.Utilities.Controls;
using MCnet.COM;
using System.Globalization;

namespace MCcl
{
	static class Program
	{
		internal enum ExitTypes { Normal = 0, Cancelled = 1, Failed = 2 }
		/// <summary>
		/// Backing value for ExitType; it starts at 0 (Normal), so a run that never sets it exits
		/// with code 0.
		/// </summary>
		private static int _exitCode = 0;
		internal static Program.ExitTypes ExitType
		{
			get { return (Program.ExitTypes)Program._exitCode; }
			set { Program._exitCode = (int)value; }
		}

		internal static string AppName
		{
			get { return Assembly.GetExecutingAssembly().GetName().Name; }
		}
		internal static string AppVersion
		{
			get
			{
				var buf = new StringBuilder();
				buf.Append(Assembly.GetExecutingAssembly().GetName().Version.Major + ".");
				buf.Append(Assembly.GetExecutingAssembly().GetName().Version.Minor + ".");
				buf.Append(Assembly.GetExecutingAssembly().GetName().Version.Build.ToString(CultureInfo.InvariantCulture));
				return buf.ToString();
			}
		}
		internal static string AppAuthor
		{
			get { return "prirenix"; }
		}
		internal static string AppNameText
		{
			get
			{
				var buf = new StringBuilder();
				buf.Append(Program.AppName);
				buf.Append(" (by " + Program.AppAuthor + ")");
				buf.Append(" v" + Program.AppVersion);
				return buf.ToString();
			}
		}
		internal static string AppUrl
		{
			get { return "http://prirenix.example/"; }
		}

		/// <summary>
		/// Stays empty when nothing is forwarded, and RunLauncher then sets no Arguments.
		/// </summary>
		private static string _launcherArguments = String.Empty;

		private static MCclOptions _options;
		internal static MCclOptions Options
		{
			// The first read creates default options, which RunProgram uses only to find the work
			// directory before it replaces them with the loaded ones.
			get { return Program._options ?? (Program._options = new MCclOptions()); }
			set { Program._options = value; }
		}

		private static bool _update = false;
		/// <summary>
		/// Zero means no override was given on the command line.
		/// </summary>
		private static int _overrideVersion = 0;

		static int Main(string[] args)
		{
			Program.ExitType = Program.RunProgram(args);
			return (int)Program.ExitType;
		}

		private static Program.ExitTypes RunProgram(string[] args)
		{
			// The default instance is needed here only for its WorkDirectory, where the saved
			// options are loaded from.
			Program.Options = MCclOptions.SafeLoadMCclOptions(Program.Options.WorkDirectory.Info);

			Program.ParseCommandLine();

			if (Program._update == true)
			{
				Program.Options.CurrentVersion = Program.GetLauncherVersion();
				MessageBox.Show(String.Format("MCcl registered version set to: {0}.", Program.Options.CurrentVersion), "MCcl", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			}
			else
				Program.RunLauncher();

			// Reached in both branches, including after RunLauncher fails an override check; a
			// parse error thrown earlier skips the save.
			Program.Options.Save();
			return Program.ExitType;
		}

		private static void ParseCommandLine()
		{
			var showHelp = false;

			// Unlike "u" and "h", "version=" requires a value, and the typed handler receives it
			// as an int.
			var p = new OptionSet()
				.Add("u|update", "updates MCcl to use the version of MC currently regestered with COM (the last one used, typically) and exits.", v => { if (v != null) Program._update = true; })
				.Add("v|version=", "allows you to override the currently registered {VERSION} for just this run. Combine with --update to set the version to use manually instead of looking up the COM registered version.", (int v) => { Program._overrideVersion = v; })
				.Add("h|help", "show this message and exit", v => showHelp = (v != null));

			// Element 0 is the program itself, so it is removed and only real arguments are
			// parsed.
			var appArgs = Environment.GetCommandLineArgs().ToList();
			if (appArgs != null && appArgs.Count > 0)
				appArgs.RemoveAt(0);

			List<String> launcherArgs;
			try
			{
				// Parse returns the arguments it did not match, and these become the forwarded
				// launcher arguments.
				launcherArgs = p.Parse(appArgs);
			}
			catch (OptionException e)
			{
				var message = new StringBuilder("Command Line Error" + Environment.NewLine);
				message.AppendLine("  Parsing Error:");
				message.AppendLine("  " + e.Message);

				// Nothing in Main catches this exception, so it ends the program.
				throw new InvalidOperationException(message.ToString(), e);
			}

			if (showHelp)
			{
				Program.ShowHelp(p);
				// Exits with the Cancelled code directly, so options are not saved and the
				// launcher does not run after help.
				Environment.Exit((int)Program.ExitTypes.Cancelled);
			}

			if (launcherArgs != null && launcherArgs.Count > 0)
			{
				var buff = new StringBuilder();
				foreach (var arg in launcherArgs)
				{
					// Arguments containing a space are quoted; for instance ["-x", "a b"] becomes
					// -x "a b" with a trailing space.
					if (arg.Contains(" "))
					{
						buff.Append('"');
						buff.Append(arg);
						buff.Append('"');
					}
					else
						buff.Append(arg);
					buff.Append(" ");
				}
				Program._launcherArguments = buff.ToString();
			}
		}

		private static void RunLauncher()
		{
			int version;
			// A nonzero override takes precedence over the stored version for this run only and is
			// not saved.
			if (Program._overrideVersion != 0)
			{
				if (Program.Options.ValidateVersion(Program._overrideVersion))
					version = Program._overrideVersion;
				else
				{
					MessageBox.Show(String.Format("The provided override Version ({0}) is invalid. MCcl will exit.", Program._overrideVersion), "MCcl Error!", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					Program.ExitType = Program.ExitTypes.Failed;
					return;
				}
			}
			else
			{
				// Zero means no version has been recorded yet, so one is looked up once and kept
				// for RunProgram to save.
				if (Program.Options.CurrentVersion == 0)
					Program.Options.CurrentVersion = Program.GetLauncherVersion();
				version = Program.Options.CurrentVersion;
			}

			var proc = new Process();
			// For version 12 this starts "MC12.exe"; MCcl does not wait for it and exits straight
			// after.
			proc.StartInfo.FileName = String.Format("MC{0}.exe", version);
			if (!String.IsNullOrEmpty(Program._launcherArguments))
				proc.StartInfo.Arguments = Program._launcherArguments;
			proc.StartInfo.CreateNoWindow = true;
			proc.StartInfo.ErrorDialog = true;
			proc.Start();
		}

		private static int GetLauncherVersion()
		{
			// A valid override wins; otherwise the version comes from the MC instance reached over
			// COM, using only its major number.
			if (Program.Options.ValidateVersion(Program._overrideVersion))
				return Program._overrideVersion;

			var netmc = new MCCom();
			netmc.Connect();
			return netmc.Version.Major;
		}

		private static void ShowHelp(OptionSet p)
		{
			// Wrapping the same builder lets WriteOptionDescriptions write into the help text
			// between the surrounding sections.
			var sw = new StringWriter();
			var buff = sw.GetStringBuilder();

			buff.AppendLine(Program.AppNameText);
			buff.AppendLine();
			buff.AppendLine("Usage: [OPTIONS] [MC OPTIONS]");
			buff.AppendLine("Automatically forward [MC OPTIONS] to the appropriate MC##.exe command launcher.");
			buff.AppendLine();
			buff.AppendLine(String.Format("The currently registered Version is: {0}.", Program.Options.CurrentVersion));
			buff.AppendLine();
			buff.AppendLine("When first run, MCcl stores the most recently used version of MC and uses that each time it is run. To update which version is used, simply launch the desired version of MC, and then run MCcl with the --update option.");
			buff.AppendLine();
			buff.AppendLine("OPTIONS:");
			p.WriteOptionDescriptions(sw);
			buff.AppendLine();
			buff.AppendLine("MC OPTIONS:");
			buff.AppendLine("Any arguments provided that aren't valid MCcl [OPTIONS] are considered to be MC Options and are sent to the MC command launcher.");

			var form = new formCommandHelp()
			{
				HelpContents = buff
			};
			// Shown modally; ParseCommandLine exits the process once the dialog closes.
			form.ShowDialog();
		}
	}
}
