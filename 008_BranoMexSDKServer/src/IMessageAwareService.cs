/*
 * Lets a service see the incoming message it is activated for.
 */
namespace BranoMex.SDK.Server
{
  public interface IMessageAwareService
  {
    void OnServiceActivated(IMessage message);
  }
}
