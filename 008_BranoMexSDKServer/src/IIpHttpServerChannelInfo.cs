namespace BranoMex.SDK.Server
{
  /// <summary>
  /// A channel that also exposes the HTTP request behind the call.
  /// </summary>
  public interface IIpHttpServerChannelInfo : IIpServerChannelInfo
  {
    // The HttpRequest has a security impact. Only consider the URI as safe information.
    HttpServerRequest Request { get; }
  }
}
