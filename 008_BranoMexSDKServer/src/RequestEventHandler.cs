/*
 * Signature for handlers of request events, receiving a sender and request arguments.
 */
namespace BranoMex.SDK.Server
{
  public delegate void RequestEventHandler(object sender, RequestEventArgs e);
}
