/*
 * Runs an API call given the channel, HTTP request and response, and their data streams.
 */
using System.IO;

namespace BranoMex.SDK.Server.HttpApi
{
  public interface IApiInvoker
  {
    void Invoke(IServerChannelInfo context, IHttpRequest request, IHttpResponse response, Stream requestData, Stream responseData);
  }
}
