/*
 * Base for channel descriptions that only keeps the ServerChannel passed at construction.
 */
namespace BranoMex.SDK.Server
{
    public abstract class ServerChannelInfo : IServerChannelInfo
    {
        private ServerChannel _serverChannel;

        protected ServerChannelInfo(ServerChannel serverChannel) => _serverChannel = serverChannel;

        public ServerChannel ServerChannel => _serverChannel;
    }
}
