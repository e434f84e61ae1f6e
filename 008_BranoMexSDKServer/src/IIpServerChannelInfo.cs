/*
 * Adds the underlying InternetPack connection to the network channel information.
 */
using System.Net.Sockets;
using BranoMex.InternetPack;

namespace BranoMex.SDK.Server
{
  public interface IIpServerChannelInfo : INetworkServerChannelInfo
  {
    Connection Connection { get; }
  }
}
