namespace BranoMex.SDK.Server
{
  /// <summary>
  /// roNoResponse means no reply is sent.
  /// </summary>
  public enum ResponseOptions
  {
    roDefault,
    roNoResponse
  }
}
