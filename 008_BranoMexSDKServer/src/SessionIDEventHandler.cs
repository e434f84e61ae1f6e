/*
 * Signature for handlers of session ID events, receiving a sender and arguments.
 */
namespace BranoMex.SDK.Server
{
  public delegate void SessionIDEventHandler(object sender, SessionIDEventArgs e);
}
