using System;

namespace BranoMex.SDK.Server
{
  /// <summary>
  /// What ZeroConf publishing (ZeroConfWrapper, 003's ZeroConfRegistration) needs of a server
  /// channel: whether it listens, and when it opens and closes.
  /// </summary>
  public interface IServerChannel
  {
    bool Active { get; set; }

    event EventHandler AfterOpen;
    event EventHandler BeforeClose;
  }
}
