/*
 * Carries the SuperHttp channel's request bytes over the BranoMex.InternetPack HttpClient. Two
 * separate clients are kept: one for ordinary dispatches and one for the base class's waiting
 * thread. A long wait on one client therefore never holds up a send on the other. InternalActivate
 * creates both clients, ResetConnection swaps either one for a fresh client, and
 * InternalDeactivate disposes both. A new client takes its SSL settings from SslOptions at
 * creation time. Proxy settings are copied onto the chosen client on every request.
 */
using System;
using BranoMex.InternetPack;
using System.Security.Cryptography.X509Certificates;
using BranoMex.SDK.Http;
namespace BranoMex.SDK.SuperHttp
{
  public class IpSuperHttpChannelWorker: SuperHttpClientChannelWorker
  {
    public IpSuperHttpChannelWorker()
    {
      fProxySettings = new HttpProxySettings();
      fSslOptions = new SslConnectionFactory();
    }

    #region Properties
    /// <summary>
    /// Used when the waitingThread flag is false; fRequestWait serves the waiting thread. Both are
    /// null before activation and after deactivation.
    /// </summary>
    private HttpClient fRequestDispatch;
    private HttpClient fRequestWait;
    private readonly HttpProxySettings fProxySettings;
    private readonly SslConnectionFactory fSslOptions;

    public HttpProxySettings ProxySettings
    {
      get
      {
        return fProxySettings;
      }
    }

    public SslConnectionFactory SslOptions
    {
      get
      {
        return fSslOptions;
      }
    }

    #endregion

    #region Base member override
    
    protected override void InternalActivate()
    {
      fRequestDispatch = CreateHttpClient();
      fRequestWait = CreateHttpClient();
    }

    protected override void InternalDeactivate()
    {
      if (fRequestWait != null)
      {
        fRequestWait.Dispose();
        fRequestWait = null;
      }

      if (fRequestDispatch != null)
      {
        fRequestDispatch.Dispose();
        fRequestDispatch = null;
      }
    }

    /// <summary>
    /// Builds a keep-alive binary POST to TargetUrl carrying the raw request bytes and returns the
    /// response body. Example: a base timeout of 10000 ms becomes 10 here, and 999 ms becomes 0
    /// through integer division.
    /// </summary>
    protected override byte[] DispatchRequest(bool waitingThread, byte[] request, int timeout)
    {
      // timeouts are in milliseconds for base class and seconds for HttpClient
      timeout = timeout / 1000;

      HttpClientRequest httpRequest = new HttpClientRequest();
      httpRequest.KeepAlive = true;
      httpRequest.Url = new UrlParser(TargetUrl);
      httpRequest.Header.SetHeaderValue("User-Agent", UserAgent);
      httpRequest.RequestType = RequestType.Post;
      httpRequest.Header.ContentType = "application/octet-stream";
      httpRequest.ContentBytes = request;

      // The waiting thread and dispatchers each use their own client, so CancelRequest and
      // ResetConnection can act on one side only.
      var httpClient = (!waitingThread ? fRequestDispatch : fRequestWait);
      httpClient.Timeout = timeout;
      if (this.ProxySettings.UseProxy)
      {
        // Copying on every call lets proxy changes reach clients that already exist.
        httpClient.ProxySettings.CopyProperties(this.ProxySettings);
      }
      // Only the byte array is returned, so the response object can be disposed as soon as its
      // content has been read.
      using (var httpResponse = httpClient.TryDispatch(httpRequest))
      {
        return httpResponse.ContentBytes;
      }
    }

    protected override void CancelRequest(bool waitingThread)
    {
      // Only the waiting side is aborted; dispatch calls are left to finish or time out.
      if (!waitingThread)
        return;

      try
      {
        if (fRequestWait != null)
        {
          fRequestWait.Abort();
        }
        else if (fRequestDispatch != null)
        {
          fRequestDispatch.Abort();
        }
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Aborts before disposing so a blocked call returns. The replacement client picks up the
    /// current SslOptions values.
    /// </summary>
    protected override void ResetConnection(bool waitingThread)
    {
      if (waitingThread)
      {
        if (fRequestWait != null)
        {
          fRequestWait.Abort();
          fRequestWait.Dispose();
        }

        fRequestWait = CreateHttpClient();
      }
      else
      {
        if (fRequestDispatch != null)
        {
          fRequestDispatch.Abort();
          fRequestDispatch.Dispose();
        }

        fRequestDispatch = CreateHttpClient();
      }
    }
    #endregion

    #region Helpers
    private HttpClient CreateHttpClient()
    {
      var result = new HttpClient();

      result.KeepAlive = true;
      result.UserAgent = this.UserAgent;
      // With pooling off, each HttpClient owns its connection, which keeps the dispatch and wait
      // traffic apart.
      result.UseConnectionPooling = false;
      result.TimeoutEnabled = true;

      result.SslOptions.CertificateFileName = this.SslOptions.CertificateFileName;
      result.SslOptions.CertificateSubject = this.SslOptions.CertificateSubject;
      result.SslOptions.CertificateThumbprint = this.SslOptions.CertificateThumbprint;
      result.SslOptions.TargetHostName = this.SslOptions.TargetHostName;
      result.SslOptions.RequestClientCertificate = this.SslOptions.RequestClientCertificate;
      result.SslOptions.UseTls = this.SslOptions.UseTls;
      result.SslOptions.TlsProtocols = this.SslOptions.TlsProtocols;
      result.SslOptions.Enabled = this.SslOptions.Enabled;
      result.SslOptions.Certificate = this.SslOptions.Certificate;
      // Both handlers forward to the shared SslOptions, so password prompts and certificate checks
      // go through one place for every client.
      result.SslOptions.NeedPassword += SslOptions_NeedPassword;
      result.SslOptions.ValidateRemoteCertificate += SslOptions_ValidateRemoteCertificate;

      return result;
    }

    void SslOptions_ValidateRemoteCertificate(object sender, SslValidateCertificateEventArgs e)
    {
      // The handshake is cancelled whenever SslOptions rejects the remote certificate.
      e.Cancel = !SslOptions.OnValidateRemoteCertificate(e.Certificate, e.Chain, e.SslPolicyErrors, false);
    }

    void SslOptions_NeedPassword(object sender, SslNeedPasswordEventArgs e)
    {
      this.SslOptions.OnNeedPassword(e);
    }

    #endregion
  }
}
