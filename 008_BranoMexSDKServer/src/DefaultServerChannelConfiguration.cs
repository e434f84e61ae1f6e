/*
 * Fallback channel settings: HTTP on port 8099 without ZeroConf; unlike ServerChannelElement's
 * defaults, both header flags are true here and the named pipe fields are empty.
 */
using System;

namespace BranoMex.SDK.Server
{
    internal sealed class DefaultServerChannelConfiguration : IServerChannelConfiguration
    {
        public ServerChannelType ChannelType { get; set; } = ServerChannelType.Http;
        public int Port { get; set; } = 8099;
        public bool EnableZeroConf { get; set; } = false;
        public bool SendClientAccessPolicyXml { get; set; } = true;
        public bool SendCORSHeader { get; set; } = true;
        public string NamedPipePath { get; set; } = String.Empty;
        public string NamedPipeServer { get; set; } = String.Empty;
    }
}
