using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace BranoMex.SDK.Server
{
  /// <summary>
  /// Contract for a network server: its channel, message formats, sessions, events, dispatchers and
  /// TLS.
  /// </summary>
  public interface INetworkServer
  {
    #region General server setup

    ServerChannel ServerChannel { get; set; }
    int Port { get; set; }
    bool EnableZeroConf { get; set; }

    IList<IMessage> ServerMessages { get; }
    IMessage ServerMessage { get; }
    void RegisterServerMessage(IMessage message);
    void UnregisterServerMessage(IMessage message);

    SessionManager SessionManager { get; set; }
    EventSinkManager EventManager { get; set; }
    MessageQueueManager MessageQueue { get; set; }

    HttpApiDispatcher ApiDispatcher { get; set; }
    JavaScriptHttpDispatcher JavaScriptDispatcher { get; set; }

    #endregion

    #region Security Setup

    // TLS specific settings
    bool UseTLS { get; set; }

    /// <summary>
    /// Reference / baton to the TLS certificate:
    /// * when acting as HTTPS server, this is used as TLS certificate for the HTTP endpoint.
    /// * when acting as a different server, it is used as certificate to validate the peer. The client’s certificate must be the same as, or signed by, this certificate.
    /// </summary>
    X509Certificate2 Certificate { get; set; }

    /// <summary>
    /// Legacy accessor to the certificate file name of <see cref="Certificate" />.
    /// </summary>
    string CertificateFileName { get; set; }

    /// <summary>
    /// Legacy accessor to the certificate subject of <see cref="Certificate" />.
    /// </summary>
    string CertificateSubject { get; set; }

    /// <summary>
    /// Legacy accessor to the certificate thumbprint of <see cref="Certificate" />.
    /// </summary>
    string CertificateThumbprint { get; set; }

    /// <summary>
    /// Legacy accessor to the certificate store of <see cref="Certificate" />.
    /// </summary>
    string CertificateStore { get; set; }

    /// <summary>
    /// Lets the server watch its certificate source for changes.
    /// </summary>
    void SetCertificateWatcher(ICertificateWatcherFactory watcherFactory);

    #endregion

    #region Server control

    bool IsActive { get; }
    /// <summary>
    /// Starting and Started are raised around Start, and Stopping and Stopped around Stop.
    /// </summary>
    void Start();
    void Stop();

    #endregion

    #region Events

    event EventHandler Starting;
    event EventHandler Started;
    event EventHandler Stopping;
    event EventHandler Stopped;

    #endregion

    /// <summary>
    /// Applies a whole configuration at once; SetupConnectionSecurity applies only the certificate.
    /// </summary>
    void SetupServer(INetworkServerConfiguration configuration);
    void SetupConnectionSecurity(X509Certificate2 certificate);
  }
}
