// Stand-in for Media Center's COM interop types (namespace MediaCenter), which Media Center installs
// with itself and no package registry serves. Media Center is a host program these machines lack, so
// this declares only the interfaces and members that MCnet calls. Mono has no COM:
// Marshal.GetActiveObject and Type.GetTypeFromProgID throw NotImplementedException there, so
// MCComConnector reaches no Media Center here, and nothing in this tree implements these interfaces.
namespace MediaCenter
{
    /// <summary>Media Center's automation object.</summary>
    public interface IMJAutomation
    {
        IMJVersionAutomation GetVersion();

        void GetLibrary(ref string name, ref string path);

        IMJPlaylistsAutomation GetPlaylists();
    }

    /// <summary>The automation object that Media Center hands out, with its interface version.</summary>
    public interface MCAutomation : IMJAutomation
    {
        int IVersion { get; }
    }

    /// <summary>Media Center's version.</summary>
    public interface IMJVersionAutomation
    {
        int Major { get; }

        int Minor { get; }

        int Build { get; }
    }

    /// <summary>Every playlist of the library.</summary>
    public interface IMJPlaylistsAutomation
    {
        int GetNumberPlaylists();

        IMJPlaylistAutomation GetPlaylist(int index);
    }

    /// <summary>One playlist or smartlist.</summary>
    public interface IMJPlaylistAutomation
    {
        string Path { get; }

        IMJFilesAutomation GetFiles();
    }

    /// <summary>A collection of library files.</summary>
    public interface IMJFilesAutomation
    {
        int GetNumberFiles();

        IMJFileAutomation GetFile(int index);
    }

    /// <summary>One library file.</summary>
    public interface IMJFileAutomation
    {
        string GetAvailableFilename();

        bool SilentDeleteFile();
    }
}
