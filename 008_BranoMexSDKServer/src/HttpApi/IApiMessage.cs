/*
 * Extends a message with an HTTP status, a content disposition and an emptiness flag.
 */
namespace BranoMex.SDK.Server.HttpApi
{
  public interface IApiMessage : IMessage
  {
    bool IsEmpty { get; }
    int HttpStatusCode { get; }
    string ContentDisposition { get; }
  }
}
