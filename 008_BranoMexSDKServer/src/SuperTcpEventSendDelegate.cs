/*
 * Sends data under a package ID and returns an int; the worker passes its SendPackage as this
 * delegate.
 */
namespace BranoMex.SDK.Server
{
  internal delegate int SuperTcpEventSendDelegate(int id, byte[] data);
}
