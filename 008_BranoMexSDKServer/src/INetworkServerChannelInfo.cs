/*
 * Adds the local and remote IP endpoints to the server channel information.
 */
using System.Net;

namespace BranoMex.SDK.Server
{
  public interface INetworkServerChannelInfo : IServerChannelInfo
  {
    IPEndPoint LocalEndPoint { get; }
    IPEndPoint RemoteEndPoint { get; }
  }
}
