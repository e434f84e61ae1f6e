/*
 * Sets a path prefix, splits request paths into segments, and builds an API message from a route,
 * the segments, the request and its body.
 */
using System.Collections.Generic;
using System.IO;

namespace BranoMex.SDK.Server.HttpApi
{
  public interface IApiRequestParser
  {
    void SetPrefix(string prefix);
    IList<string> ParsePath(string path);
    IApiMessage ParseParameters(IApiRoute route, IList<string> path, IHttpRequest request, Stream content);
  }
}
