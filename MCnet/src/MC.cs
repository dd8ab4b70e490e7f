namespace MCnet
{
    using global::NLog;
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// This is the base class for all implementations of the MC module type.
    /// </summary>
    public abstract class MC : MCBase
    {
        /// <summary>
        /// The logger for this class.
        /// </summary>
        private static readonly Logger ClassLogger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// MC connection status indicator.
        /// </summary>
        private bool _hasConnected;
        /// <summary>
        /// Cached module name. It is fetched once through GetName after a connection and reused
        /// after that. Name returns null while HasConnected is false, whatever is cached.
        /// </summary>
        private string _name;
        /// <summary>
        /// Cached version. It is filled on the first read of Version after a connection and kept
        /// from then on. Version returns null while not connected.
        /// </summary>
        private Version _version;

        /// <summary>
        /// Gets a value indicating whether COM has been enabled.
        /// </summary>
        public abstract bool ComEnabled { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the module has connected.
        /// </summary>
        public bool HasConnected
        {
            get => this._hasConnected;
            // Set through SetProperty from the base class rather than assigned directly.
            // Subclasses only ever set this to true, so once connected it stays true for the life
            // of the object.
            protected set => this.SetProperty(ref this._hasConnected, value);
        }

        /// <summary>
        /// Gets Name.
        /// </summary>
        public override string Name => !this.HasConnected ? null : string.IsNullOrEmpty(this._name) ? (this._name = this.GetName()) : this._name;

        /// <summary>
        /// Gets Version.
        /// </summary>
        public Version Version => this.HasConnected ? this._version ?? (this._version = this.GetVersion()) : null;

        /// <summary>
        /// Queries the MC module for it's name.
        /// </summary>
        /// <returns>
        /// The name.
        /// </returns>
        protected abstract string GetName();

        /// <summary>
        /// Queries the MC module for its version.
        /// </summary>
        /// <returns>
        /// The version.
        /// </returns>
        protected abstract Version GetVersion();

        /// <summary>
        /// Attempts to connect to MC.
        /// </summary>
        /// <returns>
        /// <c>True</c> if connection was successful, otherwise <c>false</c>.
        /// </returns>
        public abstract bool Connect();

        /// <summary>
        /// Attempts to connect to MC asynchronously.
        /// </summary>
        /// <returns>
        /// <c>True</c> if connection was successful, otherwise <c>false</c>.
        /// </returns>
        public abstract Task<bool> ConnectAsync();
    }
}
