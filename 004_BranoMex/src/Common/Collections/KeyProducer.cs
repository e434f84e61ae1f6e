/*
 * Hands out increasing integer keys shared across all threads through Interlocked, so the first
 * key returned is 1.
 */
using System.Threading;

namespace BranoMex.Common.Collections
{
  class KeyProducer
  {
    private static int fCurrentKey = 0;

    public static int GetNextKey()
    {
      return Interlocked.Increment(ref fCurrentKey);
    }
  }
}
