/*
 * Connects to the running Media Center over COM, prints its version, then runs a FileRemover on
 * the playlist named by the first non-flag argument and turns its status into the exit code.
 */
using System;
using System.Linq;
using MCnet;
using MCnet.COM;
using MCnet.Legacy;
using prirenix.Common.Logging;

namespace MCnetExample
{
    /// <summary>
    /// Connects to the running Media Center, prints its version and removes the files of one
    /// smartlist from its library. Usage: MCnetExample.exe PLAYLIST_PATH [--delete-from-disk] [--delete-sidecars]
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            new SimpleConsoleLogger().ActivateLogger();
            // Flags may come before or after the path: "--delete-sidecars Music" picks "Music".
            var playlistPath = args.FirstOrDefault(arg => !arg.StartsWith("--"));
            if (playlistPath == null)
            {
                Console.WriteLine("Usage: MCnetExample.exe PLAYLIST_PATH [--delete-from-disk] [--delete-sidecars]");
                return 2;
            }

            try
            {
                var mc = new MCCom();
                mc.Connect();
                Console.WriteLine("Media Center version: {0}", mc.Version);

                var remover = new FileRemover
                {
                    PlaylistPath = playlistPath,
                    DeleteFilesFromDisk = args.Contains("--delete-from-disk"),
                    DeleteSidecars = args.Contains("--delete-sidecars")
                };
                Console.WriteLine("Status: {0}", remover.Run());
                Console.WriteLine("Processed: {0}, Skipped: {1}, Failed: {2}", remover.FilesProcessed, remover.FilesSkipped, remover.FilesFailed);
                // Only a Failed status returns 1; a run with skipped or failed files but another
                // status returns 0.
                return remover.Status == FileRemover.Statuses.Failed ? 1 : 0;
            }
            catch (Exception ex)
            {
                // Any exception from connecting or removing also returns 1, while 2 means no
                // playlist path was given.
                Console.WriteLine("Stopped: {0}", ex);
                return 1;
            }
        }
    }
}
