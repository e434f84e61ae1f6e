/*
 * Marked Remotable; passes its message and fromServer flag straight to SessionNotFoundException.
 */
namespace BranoMex.SDK.Exceptions
{
  [Remotable]
  internal class EROSessionNotFound : SessionNotFoundException
  {
    public EROSessionNotFound(string message, bool fromServer)
      : base(message, fromServer)
    {
    }
  }
}
