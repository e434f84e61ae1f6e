/*
 * Remotable exception subclass whose constructor passes message and fromServer unchanged to its
 * base.
 */
namespace BranoMex.SDK.Exceptions
{
  [Remotable]
  public class EROUnknownMethod : ServiceUnknownMethodException
  {
    public EROUnknownMethod(string message, bool fromServer): base(message, fromServer)
    {
    }
  }
}
