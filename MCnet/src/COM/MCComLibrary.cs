namespace MCnet.COM
{
    public class MCComLibrary : MCBase, IMCLibrary
    {
        private readonly string _libraryName;

        private readonly string _libraryPath;

        /// <summary>
        /// Reads the library name and path once, at construction, through the shared automation
        /// instance. This connects or launches MC if needed.
        /// </summary>
        protected internal MCComLibrary()
        {
            MCComConnector.Instance.GetLibrary(ref this._libraryName, ref this._libraryPath);
        }

        /// <summary>Gets the Name of the library.</summary>
        /// <value>The name of the library.</value>
        public override string Name => this._libraryName;

        /// <summary>
        /// Gets the library path.
        /// </summary>
        /// <value>
        /// The library path.
        /// </value>
        public string Path => this._libraryPath;
    }
}
