// Stand-in for Windows' reg.exe, which these machines lack. It does only what
// WindowsRegistryUtilities.ImportRegFile asks of it: `reg.exe IMPORT "<file>"` reads a .reg file
// (its header line, [HKEY_CURRENT_USER\...] and [HKEY_LOCAL_MACHINE\...] key lines, "name"="string"
// and "name"=dword:xxxxxxxx values) and writes it through Microsoft.Win32.Registry, which Mono keeps
// per user. It exits 0 on success and 1 on a bad command line or a missing or malformed file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace RegStub
{
    internal static class Program
    {
        private static readonly Regex KeyLine = new Regex(@"^\[(HKEY_CURRENT_USER|HKEY_LOCAL_MACHINE)\\(.+)\]$");

        private static readonly Regex StringValue = new Regex(@"^""((?:[^""\\]|\\.)*)""=""((?:[^""\\]|\\.)*)""$");

        private static readonly Regex DwordValue = new Regex(@"^""((?:[^""\\]|\\.)*)""=dword:([0-9a-fA-F]{8})$");

        private static int Main(string[] args)
        {
            if (args.Length != 2 || !string.Equals(args[0], "IMPORT", StringComparison.OrdinalIgnoreCase))
            {
                Console.Error.WriteLine("Usage: reg.exe IMPORT \"<file>\"");
                return 1;
            }

            if (!File.Exists(args[1]))
            {
                Console.Error.WriteLine("ERROR: The file does not exist: " + args[1]);
                return 1;
            }

            try
            {
                var keys = Parse(File.ReadAllLines(args[1]));
                foreach (var key in keys)
                {
                    var root = key.Hive == "HKEY_CURRENT_USER" ? Registry.CurrentUser : Registry.LocalMachine;
                    using (var subKey = root.CreateSubKey(key.Path))
                    {
                        foreach (var value in key.Values)
                            subKey.SetValue(value.Key, value.Value);
                        subKey.Flush();
                    }
                }
            }
            catch (FormatException ex)
            {
                Console.Error.WriteLine("ERROR: " + ex.Message);
                return 1;
            }

            Console.WriteLine("The operation completed successfully.");
            return 0;
        }

        /// <summary>
        /// Reads every key and value before anything is written, so a malformed file changes nothing.
        /// </summary>
        private static List<RegKey> Parse(string[] lines)
        {
            var keys = new List<RegKey>();
            var header = false;
            for (var i = 0; i < lines.Length; i++)
            {
                var line = lines[i].Trim();
                if (line.Length == 0)
                    continue;

                if (!header)
                {
                    if (line != "Windows Registry Editor Version 5.00" && line != "REGEDIT4")
                        throw new FormatException("The file is not a registry file (no header line).");
                    header = true;
                    continue;
                }

                Match match;
                // A line that the three patterns reject, such as a deletion line like
                // [-HKEY_CURRENT_USER\...] or "name"=-, a default value written as @, a hex:
                // value, or a key under another hive such as HKEY_CLASSES_ROOT, fails the whole
                // import here, whereas Windows' reg.exe imports such lines.
                if ((match = KeyLine.Match(line)).Success)
                    keys.Add(new RegKey { Hive = match.Groups[1].Value, Path = match.Groups[2].Value });
                else if (keys.Count > 0 && (match = StringValue.Match(line)).Success)
                    keys[keys.Count - 1].Values[Unescape(match.Groups[1].Value)] = Unescape(match.Groups[2].Value);
                else if (keys.Count > 0 && (match = DwordValue.Match(line)).Success)
                    keys[keys.Count - 1].Values[Unescape(match.Groups[1].Value)] = unchecked((int)uint.Parse(match.Groups[2].Value, NumberStyles.HexNumber));
                else
                    throw new FormatException(string.Format("Line {0} is not a key or a value: {1}", i + 1, line));
            }

            if (!header)
                throw new FormatException("The file is empty.");
            return keys;
        }

        private static string Unescape(string text)
        {
            return Regex.Replace(text, @"\\(.)", "$1");
        }

        private class RegKey
        {
            public string Hive;

            public string Path;

            public readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        }
    }
}
