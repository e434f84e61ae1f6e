/*
 * Channel information that also exposes the handling server channel.
 */
namespace BranoMex.SDK.Server
{
  public interface IServerChannelInfo : IChannel
  {
    ServerChannel ServerChannel { get; }
  }
}
