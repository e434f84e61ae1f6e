/*
 * Lets a service receive the server channel it was activated on.
 */
namespace BranoMex.SDK.Server
{
  public interface IChannelAwareService
  {
    void OnServiceActivated(IServerChannelInfo channel);
  }
}
