namespace MCnet
{
    /// <summary>
    /// A Media Center library: its name and the path it is stored at.
    /// </summary>
    public interface IMCLibrary : IMCBase
    {
        /// <summary>
        /// Gets the library path.
        /// </summary>
        string Path { get; }
    }
}
