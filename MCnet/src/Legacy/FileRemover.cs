namespace MCnet.Legacy
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;

    using prirenix.Common.Logging;
    using prirenix.Common.Utilities;

    using MediaCenter;

    /// <summary>
    /// Performs the MC FileRemover operations.
    /// </summary>
    public class FileRemover
    {
        /// <summary>
        /// Backing field. Set only through DeleteFilesFromDisk, which turns RemoveFilesThatExist on
        /// along with it.
        /// </summary>
        private bool _deleteFilesFromDisk;

        /// <summary>
        /// Returns a value from <see cref="Statuses"/> that reflects the state of the playlist at the completion of the call to <see cref="Run"/>.
        /// </summary>
        public Statuses Status { get; private set; }

        /// <summary>
        /// Identifies which smartlist will be processed.  Uses exact string comparison.
        /// </summary>
        public string PlaylistPath { get; set; }

        /// <summary>
        /// If set to '<c>True</c>' files that are found to exist will be removed from the the smartlist, otherwise they will be skipped.
        /// </summary>
        public bool RemoveFilesThatExist { get; set; }

        /// <summary>
        /// If set to '<c>True</c>' files that are processed will be deleted from disk, otherwise they will just be removed from the library. 
        /// </summary>
        /// <remarks>In order for files to be removed from disk <see cref="RemoveFilesThatExist"/> must also be set to true.</remarks>
        public bool DeleteFilesFromDisk
        {
            get => this._deleteFilesFromDisk;
            set
            {
                // Enabling disk deletion also forces RemoveFilesThatExist on. Disabling it leaves
                // RemoveFilesThatExist as it was.
                if (value)
                {
                    this.RemoveFilesThatExist = true;
                    this._deleteFilesFromDisk = true;
                }
                else
                {
                    this._deleteFilesFromDisk = false;
                }
            }
        }

        /// <summary>
        /// Executes this routine without regard for the <see cref="MaxFilesToRemove"/> limit.  Use care.
        /// </summary>
        public bool OverrideLimits { get; set; }

        /// <summary>
        /// Deletes the common sidecar files for JRiver files (file.jpg, file_jpg_JRSidecar.xml, file_ts_JRSidecar.xml).
        /// </summary>
        public bool DeleteSidecars { get; set; }

        /// <summary>
        /// Gets the playlist that is being worked on.
        /// </summary>
        /// <value>
        /// The playlist.
        /// </value>
        public IMJPlaylistAutomation Playlist => MCCore.GetPlaylist(this.PlaylistPath);

        /// <summary>
        /// Gets the number of files in the playlist that we're working on.
        /// </summary>
        /// <value>
        /// The files in list.
        /// </value>
        public int FilesInList => this.Playlist.GetFiles().GetNumberFiles();

        /// <summary>
        /// Gets the files that have been processed.  A processed file has been removed from the library, and possibly
        /// also deleted from disk, if requested.
        /// </summary>
        /// <value>
        /// The files processed.
        /// </value>
        public int FilesProcessed { get; private set; }

        /// <summary>
        /// Gets the files that were skipped.  A skipped file is one that exists on disk and we are choosing not to delete it for some reason.
        /// </summary>
        /// <value>
        /// The files skipped.
        /// </value>
        public int FilesSkipped { get; private set; }

        /// <summary>
        /// Gets the files failed.  A failed file is one that could not be removed for some reason.
        /// </summary>
        /// <value>
        /// The files failed.
        /// </value>
        public int FilesFailed { get; private set; }

        /// <summary>
        /// Gets the maximum files that this routine is allowed to remove in one pass.
        /// </summary>
        /// <value>
        /// The maximum files to remove.
        /// </value>
        /// <remarks>The value is hard-coded to 20 as an additional precaution.</remarks>
        public int MaxFilesToRemove => 20;

        /// <summary>
        /// Starts the processing of the playlist.
        /// </summary>
        /// <returns>The final status.</returns>
        public Statuses Run()
        {
            this.Status = this.RemoveFiles(this.Playlist);

            return this.Status;
        }

        private Statuses RemoveFiles(IMJPlaylistAutomation playlist)
        {
            // A FileRemover runs once. After Run has produced Completed or Failed, later calls
            // return that stored status without touching the library.
            if (this.Status != Statuses.Unprocessed)
            {
                return this.Status;
            }

            if (MCCore.IsNetworkLibrary())
            {
                throw new InvalidOperationException("Media Center is using a Network Library.  This operation requires a local library.");
            }

            // The Playlist property looks up PlaylistPath again on every access, so this check and
            // FilesInList each do a fresh lookup.
            if (this.Playlist == null)
            {
                throw new ArgumentException("Playlist provided is invalid or does not exist in Media Center: " + this.PlaylistPath, nameof(playlist));
            }

            // An empty playlist counts as Completed, not Unprocessed.
            if (this.FilesInList < 1)
            {
                SimpleLogger.Instance.Info("There are no files to process.");
                return Statuses.Completed;
            }

            Statuses returnStatus = Statuses.Unprocessed;

            List<IMJFileAutomation> mcPlaylist = MCCore.GetMCFileList(playlist.GetFiles());

            foreach (IMJFileAutomation mcFile in mcPlaylist)
            {
                // The cap counts only processed files. Skipped and failed files do not count
                // toward MaxFilesToRemove (20) unless OverrideLimits is set.
                if (this.FilesProcessed >= this.MaxFilesToRemove & !this.OverrideLimits)
                {
                    SimpleLogger.Instance.Warn("Max Files to Remove reached: " + this.FilesProcessed + ".  Aborting remainder of queue.");
                    // Hitting the cap returns Unprocessed even if some files were already removed.
                    // The counters still show how many were.
                    return Statuses.Unprocessed;
                }

                Statuses fileStatus = RemoveFile(mcFile);

                // RemoveFile reports a skip as Unprocessed, so that value is counted as skipped
                // here, not as an error.
                if (fileStatus == Statuses.Completed)
                {
                    this.FilesProcessed += 1;
                }
                else if (fileStatus == Statuses.Unprocessed)
                {
                    this.FilesSkipped += 1;
                }
                else
                {
                    this.FilesFailed += 1;
                    returnStatus = Statuses.Failed;
                }

                // A 300 ms pause after each file when removal is enabled. For example, 20 files
                // add about 6 seconds.
                if (this.RemoveFilesThatExist || this.DeleteFilesFromDisk)
                {
                    Thread.Sleep(300);
                }
            }

            // Example: 3 processed and 2 skipped gives Completed. Any single failure makes the
            // result Failed, whatever else succeeded.
            if (returnStatus == Statuses.Unprocessed & this.FilesProcessed > 0)
            {
                return Statuses.Completed;
            }

            return returnStatus;
        }

        private Statuses RemoveFile(IMJFileAutomation mcFile)
        {
            SimpleLogger.Instance.Info("Removing file: " + mcFile.GetAvailableFilename());

            FileInfo file;

            try
            {
                // The path comes from MC. Malformed or inaccessible paths fail just this entry,
                // while other exceptions abort the run.
                file = new FileInfo(mcFile.GetAvailableFilename());
            }
            catch (Exception ex)
            {
                if (ex is UnauthorizedAccessException || ex is System.Security.SecurityException
                    || ex is PathTooLongException || ex is ArgumentNullException
                    || ex is ArgumentException || ex is NotSupportedException)
                {
                    // If filesystem doesn't have access, fail this entry.
                    SimpleLogger.Instance.Error("  File removal failed due to filesystem error: " + ex.Message);
                    return Statuses.Failed;
                }

                throw;
            }

            // Re-reads file state so that Exists reflects the disk at this moment rather than any
            // cached value.
            file.Refresh();

            if (file.Exists)
            {
                SimpleLogger.Instance.Info("  File exists on disk.  Remove Existing flag is: " + this.RemoveFilesThatExist);
                // The file exists.
                if (this.RemoveFilesThatExist)
                {
                    // The file is removed from the library first. A failure here returns before
                    // anything on disk is touched.
                    if (mcFile.SilentDeleteFile())
                    {
                        SimpleLogger.Instance.Info("  File removed.");
                    }
                    else
                    {
                        SimpleLogger.Instance.Error("  MC failed to remove the file.");
                        return Statuses.Failed;
                    }

                    // The library entry is already gone at this point, so a failed disk deletion
                    // still leaves it removed from MC.
                    return this.DeleteFilesFromDisk ? DeleteFiles(file) : Statuses.Completed;
                }

                // Skip it for now until the rule changes.
                SimpleLogger.Instance.Info("  File skipped.");
                return Statuses.Unprocessed;
            }

            // The file doesn't exist.  Remove it from MC.
            if (mcFile.SilentDeleteFile())
            {
                SimpleLogger.Instance.Info("  File removed.");
                return Statuses.Completed;
            }

            SimpleLogger.Instance.Error("  MC failed to remove the file.");
            return Statuses.Failed;
        }

        private Statuses DeleteFiles(FileInfo file)
        {
            if (file == null)
            {
                throw new ArgumentNullException(nameof(file));
            }

            SimpleLogger.Instance.Info("  Deleting file from disk (flag is: " + this.DeleteFilesFromDisk + ")");

            List<FileInfo> deleteList = new List<FileInfo>();

            if (this.DeleteSidecars)
            {
                // Sidecars are matched by the media file's base name. For example, movie.mkv
                // matches movie.jpg, movie_mkv_JRSidecar.xml and movie.mkv.properties.
                string fileNameWoExt = Path.GetFileNameWithoutExtension(file.FullName);

                if (string.IsNullOrEmpty(fileNameWoExt))
                {
                    throw new ArgumentException("Invalid file provided (no filename): " + file.FullName, nameof(file));
                }

                List<string> validSidecarNames = new List<string>
                                                     {
                                                         fileNameWoExt + ".jpg",
                                                         $"{fileNameWoExt}.nfo",
                                                         $"{fileNameWoExt}_{FilesystemUtilities.FileExtensionWithoutDot(file.Extension)}_JRSidecar.xml",
                                                         $"{fileNameWoExt}_ts_JRSidecar.xml",
                                                         $"{fileNameWoExt}_mpg_JRSidecar.xml",
                                                         file.Name + ".properties"
                                                     };

                if (!string.IsNullOrEmpty(file.DirectoryName))
                {
                    var directory = new DirectoryInfo(file.DirectoryName);
                    // The wildcard only narrows the listing. The exact-name check that follows
                    // decides which files are deleted.
                    FileInfo[] filesInDir = directory.GetFiles(Path.GetFileNameWithoutExtension(file.FullName) + "*", SearchOption.TopDirectoryOnly);

                    deleteList.AddRange(filesInDir.Where(matchFile => validSidecarNames.Contains(matchFile.Name)));
                }
                else
                {
                    throw new ArgumentException("File directory cannot be null or empty. Source filename: " + file.FullName, nameof(file));
                }
            }

            // The media file itself is added last, so its sidecars are deleted before it.
            deleteList.Add(file);

            foreach (FileInfo fileInDeletelist in deleteList)
            {
                SimpleLogger.Instance.Info("   * Deleting: " + fileInDeletelist.Name);

                try
                {
                    fileInDeletelist.Delete();
                    SimpleLogger.Instance.Info("   File Deleted.");
                }
                catch (Exception ex)
                {
                    // If filesystem doesn't have access, or the file is in use, fail this entry.
                    if (ex is System.Security.SecurityException || ex is UnauthorizedAccessException || ex is IOException)
                    {
                        SimpleLogger.Instance.Error("   File Deletion failed: " + ex.Message);
                        // Stops at the first such failure. Files earlier in the list stay
                        // deleted and the rest are left in place.
                        return Statuses.Failed;
                    }

                    throw;
                }
            }

            return Statuses.Completed;
        }

        /// <summary>
        ///     This enumeration is for tracking the status of the smartlist files that are being examined.
        /// </summary>
        public enum Statuses
        {
            /// <summary>
            /// The process failed.
            /// </summary>
            Failed = -1,

            /// <summary>
            /// The file has not been processed.  This is the default value, and indicates something's wrong.
            /// </summary>
            Unprocessed = 0,

            /// <summary>
            /// The process is complete.
            /// </summary>
            Completed = 1
        }
    }
}
