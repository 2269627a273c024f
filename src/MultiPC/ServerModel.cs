/*
 * Holds which host a multi-PC setup talks to and whether multi-PC is on. When multi-PC is off at
 * construction, the host is set to the local host constant. Available is true whenever a host name
 * is set.
 */
using RenlaVan.Interfaces.MultiPC;
using RenlaVan.Utilities.Extensions;


namespace RenlaVan.Utilities.MultiPC
{
    public sealed class ServerModel : IServerModel
    {
        private string HostName { get; set; }
        private bool MultiPCEnabled { get; set; }
        private bool Available => !HostName.IsNullOrEmpty();

        public IServerModel ServerModelItf => this;

        public ServerModel(bool enableMultiPC, string hostName)
        {
            MultiPCEnabled = enableMultiPC;
            // The given hostName is ignored when multi-PC is off; the IServerModel setters can
            // later change either value on its own.
            HostName = MultiPCEnabled ? hostName : Constants.Localhost;
        }

        #region IServerModel

        bool IServerModel.Available => Available;
        bool IServerModel.MultiPCEnabled { get => MultiPCEnabled; set => MultiPCEnabled = value; }
        string IServerModel.HostName { get => HostName; set => HostName = value; }

        #endregion
    }
}
