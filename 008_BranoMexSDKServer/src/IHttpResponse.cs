/*
 * Exposes the headers, status code and content type of an HTTP response.
 */
using System.Net;

namespace BranoMex.SDK.Server
{
  public interface IHttpResponse
  {
    IHttpHeader Header { get; }
    HttpStatusCode HttpCode { get; set; }
    string ContentType { get; set; }
  }
}
