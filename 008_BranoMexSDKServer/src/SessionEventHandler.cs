/*
 * Signature for handlers of session events, receiving a sender and session arguments.
 */
namespace BranoMex.SDK.Server
{
  public delegate void SessionEventHandler(object sender, SessionEventArgs e);
}
