namespace MCnet
{
    using System;
    using System.Collections.Generic;

    using MCnet.COM;

    using MediaCenter;

    /// <summary>
    /// Looks up playlists, files and the library of the connected Media Center.
    /// </summary>
    public static class MCCore
    {
        /// <summary>
        /// Gets the playlist whose Path equals <paramref name="path"/> exactly, or null.
        /// </summary>
        public static IMJPlaylistAutomation GetPlaylist(string path)
        {
            IMJPlaylistsAutomation playlists = MCComConnector.Instance.GetPlaylists();

            for (int i = 0; i < playlists.GetNumberPlaylists(); i++)
            {
                IMJPlaylistAutomation playlist = playlists.GetPlaylist(i);
                if (string.Equals(playlist.Path, path, StringComparison.Ordinal))
                {
                    return playlist;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets a value indicating whether the library is stored at a network address rather than in a
        /// local folder.
        /// </summary>
        public static bool IsNetworkLibrary()
        {
            return IsNetworkPath(new MCComLibrary().Path);
        }

        /// <summary>
        /// Gets every file of the collection, in order.
        /// </summary>
        public static List<IMJFileAutomation> GetMCFileList(IMJFilesAutomation files)
        {
            var list = new List<IMJFileAutomation>();

            for (int i = 0; i < files.GetNumberFiles(); i++)
            {
                list.Add(files.GetFile(i));
            }

            return list;
        }

        /// <summary>
        /// A UNC path (\\server\share) or an address with a scheme other than file is a network
        /// address.
        /// </summary>
        internal static bool IsNetworkPath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }

            if (path.StartsWith(@"\\", StringComparison.Ordinal))
            {
                return true;
            }

            return Uri.TryCreate(path, UriKind.Absolute, out Uri uri) && !uri.IsFile;
        }
    }
}
