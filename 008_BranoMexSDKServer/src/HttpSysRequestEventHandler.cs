/*
 * Signature for handlers of HttpSys request events, receiving a sender and request arguments.
 */
namespace BranoMex.SDK.Server
{
  public delegate void HttpSysRequestEventHandler(object sender, HttpSysRequestEventArgs e);
}
