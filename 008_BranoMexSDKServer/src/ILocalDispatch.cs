/*
 * Dispatches a request stream and returns a response stream.
 */
using System.IO;

namespace BranoMex.SDK.Server
{
  public interface ILocalDispatch
  {
    Stream Dispatch(Stream request);
  }
}
