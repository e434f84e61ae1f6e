using System;

namespace BranoMex.SDK.Server
{
    /// <summary>
    /// Channel defaults: HTTP on port 8099. Unlike the ServerChannelElement defaults, policy XML
    /// and CORS are on and the pipe settings are empty.
    /// </summary>
    internal sealed class DefaultServerChannelConfiguration : IServerChannelConfiguration
    {
        public ServerChannelType ChannelType
        {
            get { return ServerChannelType.Http; }
        }
        public int Port
        {
            get { return 8099; }
        }
        public bool EnableZeroConfSupport
        {
            get { return false; }
        }
        public bool SendClientAccessPolicyXml
        {
            get { return true; }
        }
        public bool SendCORSHeader
        {
            get { return true; }
        }
        public string NamedPipePath
        {
            get { return String.Empty; }
        }
        public string NamedPipeServer
        {
            get { return String.Empty; }
        }
    }
}
