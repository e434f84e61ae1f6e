/*
 * Watches a certificate located by thumbprint, file, subject or store, given a callback that takes
 * an X509Certificate2.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace BranoMex.SDK.Server
{
  public interface ICertificateWatcherFactory
  {
    ICertificateWatcher Watch(string thumbprint, string filename, string subject, string store, Action<X509Certificate2> callback);
  }
}
