/*
 * Calls one method on a service for a message and reports response options through the out
 * parameter.
 */
namespace BranoMex.SDK.Server
{
  public delegate void ServiceMethodInvoker(IROService service, IMessage message, IServerChannelInfo channelInfo,
    out ResponseOptions responseOptions);
}
