/*
 * Abstract base with no members; only derived classes can construct it, through the protected
 * constructor.
 */
namespace BranoMex.SDK
{
  public abstract class EventSinkInvoker
  {
    protected EventSinkInvoker()
    {
    }
  }
}
