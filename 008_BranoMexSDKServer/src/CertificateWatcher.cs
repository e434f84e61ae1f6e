/*
 * Polls on a timer for a certificate and calls the callback only when the loaded certificate's
 * thumbprint differs from the last one seen, then remembers the new thumbprint. A failed or null
 * load is skipped until the next tick.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace BranoMex.SDK.Server
{
  internal sealed class CertificateWatcher : ICertificateWatcher
  {
    string _thumbprint;
    private readonly string _filename;
    private readonly string _subject;
    private readonly string _store;
    private readonly Action<X509Certificate2> _callback;
    private readonly Timer _timer;

    public CertificateWatcher(int period, string thumbprint, string filename, string subject, string store, Action<X509Certificate2> callback)
    {
      _thumbprint = thumbprint;
      _filename = filename;
      _subject = subject;
      _store = store;
      _callback = callback;
      // The period is in seconds and serves as both the first delay and the interval, so 900 first
      // fires after 15 minutes.
      _timer = new Timer(TimerCallback, null, TimeSpan.FromSeconds(period), TimeSpan.FromSeconds(period));
    }

    public void Dispose() { _timer.Dispose(); }

    private void TimerCallback(object state)
    {
      var actual = LoadActualCertificate();
      if (actual == null) { return; }
      var thumbprint = actual.Thumbprint;
      if (thumbprint == _thumbprint) { return; }
      _thumbprint = thumbprint;
      _callback(actual);
    }

    private X509Certificate2 LoadActualCertificate()
    {
      try
      {
        // A non-empty filename takes priority; otherwise the store is searched by subject, and any
        // exception yields null.
        return string.IsNullOrEmpty(_filename)
          ? CertificateLoader.LoadFromStore(CertificateFindType.BySubject, _subject, _store)
          : CertificateLoader.LoadFromFile(_filename, null);
      }
      catch (Exception) { return null; }
    }
  }
}
