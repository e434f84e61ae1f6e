using System;

namespace BranoMex.SDK.Server
{
  /// <summary>
  /// A running check for a changed certificate; disposing it stops the check.
  /// </summary>
  public interface ICertificateWatcher : IDisposable
  {
  }
}
