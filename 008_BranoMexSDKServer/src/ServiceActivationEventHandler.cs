/*
 * Delegate signature for handlers of service activation events.
 */
namespace BranoMex.SDK.Server
{
  public delegate void ServiceActivationEventHandler(object sender, ServiceActivationEventArgs e);
}
