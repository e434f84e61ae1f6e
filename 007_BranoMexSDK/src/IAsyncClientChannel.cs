/*
 * Declares a request call returning a string, plus status checks and response retrieval by message
 * ID.
 */
using System.IO;

namespace BranoMex.SDK
{
  public interface IAsyncClientChannel
  {
    string InvokeRequest(Stream aRequest, bool iGetResponse);
    void RetrieveResponse(string aMessageID, Stream aResponse);
    bool CheckStatus(string iMessageID);
  }
}
