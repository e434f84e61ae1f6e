namespace BranoMex.SDK.Server
{
  /// <summary>
  /// roNoResponse means no reply is sent.
  /// </summary>
  public enum ResponseOptions
  {
    roDefault,
    roNoResponse,
    // Names the 005 invokers use: the instance is freed after the reply, as by default.
    FreeInstance = roDefault,
    None = roDefault
  }
}
