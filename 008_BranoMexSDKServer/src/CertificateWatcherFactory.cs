/*
 * Creates certificate watchers that all share one polling period in seconds, 900 (15 × 60) by
 * default; each Watch call starts a new watcher whose timer runs until that watcher is disposed.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace BranoMex.SDK.Server
{
  public sealed class CertificateWatcherFactory : ICertificateWatcherFactory
  {
    private const int DEFAULT_WATCH_PERIOD_SECONDS = 15 * 60;
    private readonly int _period;

    public CertificateWatcherFactory() : this(DEFAULT_WATCH_PERIOD_SECONDS) { }

    public CertificateWatcherFactory(int period) { _period = period; }

    public ICertificateWatcher Watch(string thumbprint, string filename, string subject, string store, Action<X509Certificate2> callback)
    {
      return new CertificateWatcher(_period, thumbprint, filename, subject, store, callback);
    }
  }
}
