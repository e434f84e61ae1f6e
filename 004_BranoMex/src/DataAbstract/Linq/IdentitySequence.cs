/*
 * Hands out a thread-safe, strictly decreasing sequence of long values starting at -1, with reads
 * and decrements sharing one lock.
 */
namespace BranoMex.DataAbstract.Linq
{
  public class IdentitySequence
  {
    private long fCurrentValue;
    public long CurrentValue
    {
      get
      {
        lock ( fSyncRoot )
        {
          return fCurrentValue;
        }
      }
    }

    public long GetNextValue()
    {
      lock ( fSyncRoot )
      {
        return --fCurrentValue;
      }
    }
    private readonly object fSyncRoot = new object();
  }
}
