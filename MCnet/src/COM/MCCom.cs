/*
 * Connects to MC through the shared static COM connector, which reuses one automation object or
 * creates it on first use. The version is read from that object, and the connection flag is only
 * ever set to true.
 */
namespace MCnet.COM
{
    using System;
    using System.Threading.Tasks;

    public class MCCom : MC
    {
        public override bool ComEnabled => true;

        protected override string GetName()
        {
            throw new NotSupportedException();
        }

        protected override Version GetVersion()
        {
            int major = MCComConnector.Instance.GetVersion().Major;
            int minor = MCComConnector.Instance.GetVersion().Minor;
            int build = MCComConnector.Instance.GetVersion().Build;
            return new Version(major, minor, build);
        }

        public override bool Connect()
        {
            if (MCComConnector.Connect())
            {
                this.HasConnected = true;
            }

            // A false from a later Connect leaves the flag true if an earlier one succeeded.
            return this.HasConnected;
        }

        public override async Task<bool> ConnectAsync()
        {
            // Task.Run moves the blocking connect, which may launch MC, off the calling thread.
            if (await Task.Run(() => MCComConnector.Connect()))
            {
                this.HasConnected = true;
            }

            return this.HasConnected;
        }
    }
}
