using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using BranoMex.InternetPack;

namespace BranoMex.SDK.Server
{
  /// <summary>
  /// Provides the NetworkServer type that encapsulate all the common behaviors
  /// for configuring and starting the network server.
  /// </summary>
  public class NetworkServer : INetworkServer
  {
    private readonly IList<IMessage> _serverMessages;
    private ZeroConfWrapper _zeroConfManager;
    private ICertificateWatcherFactory _certificateWatcherFactory;
    private IDisposable _certificateWatcher;

    /// <summary>
    /// Initializes a new instance of the NetworkServer class.
    /// </summary>
    public NetworkServer()
    {
      // Starts with room for two messages, since a server usually registers only one or two.
      _serverMessages = new List<IMessage>(2);
    }

    #region Properties

    /// <summary>
    /// Gets or sets the instance of the server channel that the netwoek server uses to listen and handle incoming request.
    /// </summary>
    public ServerChannel ServerChannel
    {
      get { return _serverChannel; }
      set
      {
        this.CheckNetworkServerState();
        _serverChannel = value;
      }
    }

    /// <summary>
    /// Gets or sets the port number that the server channel will choose to listen for incoming requests.
    /// </summary>
    public int Port
    {
      get { return _port; }
      set
      {
        this.CheckNetworkServerState();
        _port = value;
      }
    }

    /// <summary>
    /// Gets or sets a value that indicates whether the network server will publish the server configuration
    /// to be discovered by a client that supports Apple's Bounjour and/or UPnP.
    /// </summary>
    public bool EnableZeroConf
    {
      get { return _enableZeroConf; }
      set
      {
        this.CheckNetworkServerState();
        _enableZeroConf = value;
      }
    }

    /// <summary>
    /// Gets the array of instances that implements the IMessage interface know to the server.
    /// The server will handle the incoming requests by delegating it to the correct message instance
    /// and the matching suitable service operation.
    /// </summary>
    public IList<IMessage> ServerMessages
    {
      // Returns a read-only view; changes must go through RegisterServerMessage or
      // UnregisterServerMessage so the state check runs.
      get { return new System.Collections.ObjectModel.ReadOnlyCollection<IMessage>(_serverMessages); }
    }

    /// <summary>
    /// Gets a single instnace of IMessage. If the server has a single message instance setted it will return that
    /// otherwise it will set a new instance of BinMessaege and return it.
    /// </summary>
    public IMessage ServerMessage
    {
      get
      {
        // Reading this property can add a BinMessage, and that add throws if the channel is
        // already active.
        if (_serverMessages.Count == 0)
        {
          this.RegisterServerMessage(new BinMessage());
        }
        return _serverMessages[0];
      }
    }

    /// <summary>
    /// Gets or sets the instance that the server will use to create and manage the internal server
    /// session and the password strength (if any).
    /// This property value will be forwarded to the ServerChannel's dispatchers.
    /// </summary>
    public SessionManager SessionManager
    {
      get { return _sessionManager; }
      set
      {
        this.CheckNetworkServerState();
        _sessionManager = value;
      }
    }

    /// <summary>
    /// Gets or sets the instance that the server will use to create and managage server side callbacks for clients.
    /// This property value will be forwarded to the ServerChannel's dispatchers.
    /// </summary>
    public EventSinkManager EventManager
    {
      get { return _eventManager; }
      set
      {
        this.CheckNetworkServerState();
        _eventManager = value;
      }
    }

    /// <summary>
    /// Gets or sets the instance that the server will use to create and manage the servr side callback queues.
    /// </summary>
    public MessageQueueManager MessageQueue
    {
      get { return _messageQueue; }
      set
      {
        this.CheckNetworkServerState();
        _messageQueue = value;
      }
    }

    /// <summary>
    /// Gets or sets the instance that will be used by the server channel to handle the http api requests.
    /// </summary>
    public HttpApiDispatcher ApiDispatcher
    {
      get { return _apiDispatcher; }
      set
      {
        this.CheckNetworkServerState();
        _apiDispatcher = value;
      }
    }

    /// <summary>
    /// Gets or sets the instance that will be used by the server channel to handle the http script requests.
    /// </summary>
    public JavaScriptHttpDispatcher JavaScriptDispatcher
    {
      get { return _jsDispatcher; }
      set
      {
        this.CheckNetworkServerState();
        _jsDispatcher = value;
      }
    }

    /// <summary>
    /// Gets or sets a value that indicates whether the server channel will be configured to use
    /// a ssl/tls connection to secure the service comunication.
    /// </summary>
    public bool UseTLS
    {
      get { return _useTLS; }
      set
      {
        this.CheckNetworkServerState();
        _useTLS = value;
      }
    }

    /// <summary>
    /// Gets or sets the X509Certificate2 instance that will be used by the server channel to
    /// enable the ssl/tls connection for securing the service comunication.
    /// </summary>
    public X509Certificate2 Certificate
    {
      get { return _certificate; }
      set
      {
        this.CheckNetworkServerState();
        _certificate = value;
      }
    }

    /// <summary>
    /// Gets or sets the URI/path of the X509Certificate2 instance to be loaded and used by the server channel to
    /// enable the ssl/tls connection for securing the service comunication.
    /// </summary>
    public string CertificateFileName
    {
      get { return _certificateFileName; }
      set
      {
        this.CheckNetworkServerState();
        _certificateFileName = value;
      }
    }

    /// <summary>
    /// Gets or sets the Subject of the X509Certificate2 instance to be loaded and used by the server channel to
    /// enable the ssl/tls connection for securing the service comunication.
    /// </summary>
    public string CertificateSubject
    {
      get { return _certificateSubject; }
      set
      {
        this.CheckNetworkServerState();
        _certificateSubject = value;
      }
    }

    /// <summary>
    /// Gets or sets the Thumbprint of the X509Certificate2 instance to be loaded and used by the server channel to
    /// enable the ssl/tls connection for securing the service comunication.
    /// </summary>
    public string CertificateThumbprint
    {
      get { return _certificateThumbprint; }
      set
      {
        this.CheckNetworkServerState();
        _certificateThumbprint = value;
      }
    }

    /// <summary>
    /// Gets or sets the Store Location of the X509Certificate2 instance to be loaded and used by the server channel to
    /// enable the ssl/tls connection for securing the service comunication.
    /// </summary>
    public string CertificateStore
    {
      get { return _certificateStore; }
      set
      {
        this.CheckNetworkServerState();
        _certificateStore = value;
      }
    }

    #endregion

    #region Event Members

    /// <summary>
    /// Occurs before the network server tries to create and open the ServerChannel instance.
    /// </summary>
    public event EventHandler Starting;

    /// <summary>
    /// Occurs after the network server succeed creating and opening the ServerChannel instance.
    /// </summary>
    public event EventHandler Started;

    /// <summary>
    /// Occurs before the network server tries to close the ServerChannel instance.
    /// </summary>
    public event EventHandler Stopping;

    /// <summary>
    /// Occurs after the network server succeed closing the ServerChannel instance.
    /// </summary>
    public event EventHandler Stopped;

    protected virtual void OnStarting()
    {
      if (Starting != null)
      {
        Starting(this, EventArgs.Empty);
      }
    }

    protected virtual void OnStarted()
    {
      if (Started != null)
      {
        Started(this, EventArgs.Empty);
      }
    }

    protected virtual void OnStopping()
    {
      if (Stopping != null)
      {
        Stopping(this, EventArgs.Empty);
      }
    }

    protected virtual void OnStopped()
    {
      if (Stopped != null)
      {
        Stopped(this, EventArgs.Empty);
      }
    }

    #endregion

    #region Certificate Watcher

    /// <summary>
    /// Assigns a new instance of IConfigurationWatcher to the server
    /// </summary>
    /// <param name="watcherFactory">An instance of IConfigurationWatcher</param>
    public void SetCertificateWatcher(ICertificateWatcherFactory watcherFactory)
    {
      this.TryStopCertificateWatcher();
      _certificateWatcherFactory = watcherFactory;
    }

    private void TryStartCertificateWatcher(X509Certificate2 certificate)
    {
      // The watcher runs only when TLS is on and the channel supports it, and when the certificate
      // was looked up by file or subject. A certificate set directly or chosen by thumbprint is
      // never watched.
      if (_certificateWatcherFactory == null || !UseTLS || certificate == null || this.GetConnectionSecurityOptions() == null || Certificate != null ||
          !string.IsNullOrEmpty(CertificateThumbprint) || (string.IsNullOrEmpty(CertificateFileName) && string.IsNullOrEmpty(CertificateSubject))) { return; }
      _certificateWatcher = _certificateWatcherFactory.Watch(certificate.Thumbprint, CertificateFileName, CertificateSubject, CertificateStore, CertificateWatcherCallback);
    }

    private void TryStopCertificateWatcher()
    {
      if (_certificateWatcher == null) { return; }
      _certificateWatcher.Dispose();
      _certificateWatcher = null;
    }

    /// <summary>
    /// Called by the certificate watcher when a changed certificate is found. You can override this method to provide additional functionality.
    /// </summary>
    protected virtual void CertificateWatcherCallback(X509Certificate2 certificate)
    {
      // Swaps the certificate on the live channel options, then restarts the watcher with the new
      // thumbprint as its baseline.
      var securityOptions = this.GetConnectionSecurityOptions();
      if (securityOptions == null) { return; }
      securityOptions.Certificate = certificate;
      this.TryStopCertificateWatcher();
      this.TryStartCertificateWatcher(certificate);
    }

    #endregion

    #region Setup Members

    /// <summary>
    /// Adds a new instnace of IMessage to the public array of messages.
    /// </summary>
    /// <param name="message"></param>
    public void RegisterServerMessage(IMessage message)
    {
      this.CheckNetworkServerState();
      // Messages are unique by DefaultDispatcherName; registering a second one with the same name
      // replaces the first.
      var registered = _serverMessages.FirstOrDefault(m => m.DefaultDispatcherName == message.DefaultDispatcherName);
      if (registered != null) { _serverMessages.Remove(registered); }
      _serverMessages.Add(message);
    }

    /// <summary>
    /// Removes the instnace of IMessage from the public array of messages.
    /// </summary>
    /// <param name="message"></param>
    public void UnregisterServerMessage(IMessage message)
    {
      this.CheckNetworkServerState();
      _serverMessages.Remove(message);
    }

    /// <summary>
    /// Gets a value that idnciates whether the server is currently executing.
    /// </summary>
    public bool IsActive { get { return this.ServerChannel.Active; } }

    /// <summary>
    /// Create an instance of the ServerChannel type with the specified configuration,
    /// called by the internal SetupServer method.
    /// </summary>
    protected virtual ServerChannel CreateCustomServerChannel(IServerChannelConfiguration configuration)
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Create an instance of the Message type with the specified configuration,
    /// called by the CreateServerMessages method.
    /// </summary>
    protected virtual Message CreateCustomMessage(IServerMessageConfiguration configuration)
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Create an instance of the SessionManager type with the specified configuration,
    /// called by the internal SetupServer method.
    /// </summary>
    protected virtual SessionManager CreateCustomSessionManager(ISessionManagerConfiguration configuration)
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Create an instance of the MessageQueueManager type with the specified configuration,
    /// called by the internal SetupServer method.
    /// </summary>
    protected virtual MessageQueueManager CreateCustomMessageQueue(ISessionManagerConfiguration configuration)
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Register ServerChannel and ServerMessages properties value to the ZeroConf Service,
    /// called by the internal Start method.
    /// </summary>
    protected virtual void RegisterZeroConfService()
    {
      if (!this.EnableZeroConf) { return; }
      if (_zeroConfManager == null) { _zeroConfManager = new ZeroConfWrapper(); }
      _zeroConfManager.RegisterServices(this.ServerChannel);
    }

    /// <summary>
    /// Unregisters ServerChannel and ServerMessages properties value from the ZeroConf Service,
    /// called by the internal Stop method.
    /// </summary>
    protected virtual void UnregisterZeroConfService()
    {
      if (!this.EnableZeroConf) { return; }
      if (_zeroConfManager != null) { _zeroConfManager.UnregisterServices(); }
    }

    private void CheckNetworkServerState()
    {
      // All setters call this check; configuration may only change while the channel is null or
      // inactive.
      if (this.ServerChannel != null && this.ServerChannel.Active)
      {
        throw new InvalidOperationException("NetworkServer properties cannot be altered while its Server Channel is active");
      }
    }

    private void SetOlympiaConnectionState(bool state)
    {
      var sessionManager = this.SessionManager as OlympiaServerSessionManager;
      if (sessionManager == null) { return; }
      // This cast assumes the Olympia session manager always uses an IpSuperTcpClientChannel, as
      // CreateSessionManager sets it up.
      var channel = (IpSuperTcpClientChannel)sessionManager.Channel;
      channel.Active = state;
    }

    #region Start Sequence Methods

    private void SetupServerChannel()
    {
      SetServerChannelPort(this.ServerChannel, this.Port);
      SetServerChannelDispatchers(this.ServerChannel, _serverMessages);
    }

    private static void SetServerChannelPort(ServerChannel channel, int port)
    {
      // Port is set by reflection because not every channel type has a Port property; those
      // without one are left as they are.
      var property = channel.GetType().GetProperty("Port", BindingFlags.Instance | BindingFlags.Public);
      if (property != null) { property.SetValue(channel, port, null); }
    }

    private static void SetServerChannelDispatchers(ServerChannel channel, IList<IMessage> messages)
    {
      // Clears first so a restart does not add the same dispatchers twice.
      channel.Dispatchers.Clear();
      if (messages != null)
      {
        foreach (var message in messages)
        {
          channel.Dispatchers.Add(new MessageDispatcher(message.DefaultDispatcherName, message));
        }
      }
    }

    private void SetupJavaScriptDispatcher()
    {
      if (JavaScriptDispatcher != null) { JavaScriptDispatcher.Server = this.ServerChannel as IHttpServer; }
    }

    private void SetupApiDispatcher()
    {
      if (ApiDispatcher != null) { ApiDispatcher.Server = this.ServerChannel as IHttpServer; }
    }

    private void SetupEventSinkManager()
    {
      // Uses the first registered message; if none is registered, a BinMessage is created and
      // registered here.
      EventManager.Message = this.ServerMessage;
    }

    private void SetupSessionManager()
    {
      this.SetOlympiaConnectionState(true);
    }

    private void OpenServerChannel()
    {
      this.ServerChannel.Open();
    }

    /// <summary>
    /// Setup connection security options base on the provided instance.
    /// </summary>
    public void SetupConnectionSecurity(X509Certificate2 certificate)
    {
      Certificate = certificate;
    }

    private void SetupConnectionSecurity(ISecurityConfiguration configuration)
    {
      UseTLS = configuration.EnableTLS;
      CertificateFileName = configuration.CertificateFileName;
      CertificateSubject = configuration.CertificateSubject;
      CertificateThumbprint = configuration.CertificateThumbprint;
    }

    private void SetupConnectionSecurity()
    {
      var securityOptions = this.GetConnectionSecurityOptions();
      if (securityOptions == null) { return; }
      this.SetupSecurityOptions(securityOptions);
      this.SetupCertificateWatcher(securityOptions);
    }

    private void SetupSecurityOptions(SslConnectionFactory securityOptions)
    {
      // TLS stays on if the channel had already enabled it; UseTLS can only turn it on, never off.
      securityOptions.Enabled = securityOptions.Enabled || UseTLS;
      securityOptions.UseTls = true;
      securityOptions.Certificate = Certificate;
      securityOptions.CertificateFileName = CertificateFileName;
      securityOptions.CertificateSubject = CertificateSubject;
      securityOptions.CertificateThumbprint = CertificateThumbprint;
      // The configuration names the store as text ("My", "Root"...); the socket library takes its
      // StoreName.
      if (!string.IsNullOrEmpty(CertificateStore)) { securityOptions.CertificateStore = (StoreName)Enum.Parse(typeof(StoreName), CertificateStore, true); }
      // The certificate is loaded only when TLS is enabled, so the watcher below gets a null
      // certificate otherwise and does not start.
      if (securityOptions.Enabled) { securityOptions.LoadCertificate(); }
    }

    private void SetupCertificateWatcher(SslConnectionFactory securityOptions)
    {
      // A default fifteen-minute watcher factory is installed when none has been set.
      if (_certificateWatcherFactory == null) { this.SetCertificateWatcher(new CertificateWatcherFactory()); }
      this.TryStartCertificateWatcher(securityOptions.Certificate);
    }

    #endregion

    #region Stop Sequence Methods

    private SslConnectionFactory GetConnectionSecurityOptions()
    {
      var secureChannel = this.ServerChannel as ISecureConnectionChannel;
      return secureChannel == null ? null : secureChannel.SslOptions;
    }

    private void CloseServerChannel()
    {
      this.ServerChannel.Close();
    }

    private void CleanServerChannel()
    {
      this.ServerChannel.Dispatchers.Clear();
    }

    private void CleanJavaScriptDispatcher()
    {
      if (JavaScriptDispatcher != null) { JavaScriptDispatcher.Server = null; }
    }

    private void CleanEventSinkManager()
    {
      EventManager.Message = null;
    }

    private void CleanSessionManager()
    {
      SetOlympiaConnectionState(false);
    }

    #endregion

    /// <summary>
    /// Executes all the necessary internal operations required to configure the server channel and all its component.
    /// </summary>
    protected virtual void InternalStart()
    {
      // Dispatchers, security and session connection are all set before Open so the first request
      // sees a configured channel; announcing comes last, once the channel is listening.
      this.SetupServerChannel();
      this.SetupConnectionSecurity();
      this.SetupJavaScriptDispatcher();
      this.SetupApiDispatcher();
      this.SetupEventSinkManager();
      this.SetupSessionManager();
      this.OpenServerChannel();
      this.RegisterZeroConfService();
    }

    /// <summary>
    /// Executes all the necessary internal operations required to shutdown the server channel and all its component.
    /// </summary>
    protected virtual void InternalStop()
    {
      // The channel is closed first so no request arrives while its components are being cleared.
      this.CloseServerChannel();
      this.UnregisterZeroConfService();
      this.CleanSessionManager();
      this.CleanEventSinkManager();
      this.CleanJavaScriptDispatcher();
      this.CleanServerChannel();
    }

    /// <summary>
    /// Starts the configured network server instance.
    /// </summary>
    public void Start()
    {
      // An exception from InternalStart propagates and Started is not raised.
      OnStarting();
      this.InternalStart();
      OnStarted();
    }

    /// <summary>
    /// Stops the configured server instance.
    /// </summary>
    public void Stop()
    {
      OnStopping();
      this.InternalStop();
      OnStopped();
    }

    #endregion

    #region Configuration Members

    /// <summary>
    /// Configures the network server using all the specified configuration objects.
    /// </summary>
    public void SetupServer(INetworkServerConfiguration configuration)
    {
      // The channel must be created first: each later setter checks the channel state, and
      // security settings depend on the channel type.
      this.CreateServerChannel(configuration.ServerChannel);
      this.SetupConnectionSecurity(configuration.Security);
      this.CreateServerMessages(configuration.ServerMessages);
      this.CreateApiDispatcher(configuration.ApiDispatcher);
      this.CreateJavaScriptDispatcher(configuration.JavaScriptDispatcher);
      this.CreateEventSink();
      this.CreateSessionManager(configuration.SessionManager);
    }

    /// <summary>
    /// Infers the ServerChannel type based on specified configuration preferences.
    /// </summary>
    private void CreateServerChannel(IServerChannelConfiguration configuration)
    {
      ServerChannel channel;
      switch (configuration.ChannelType)
      {
        // Each listening transport gets the configured port; the plain HTTP variants also get an
        // allow-all client access policy and the configured cross-origin header.
        case ServerChannelType.Http:
          channel = new IpHttpServerChannel();
          ((IpHttpServerChannel)channel).Port = configuration.Port;
          ((IpHttpServerChannel)channel).SendClientAccessPolicyXml = ClientAccessPolicyType.AllowAll;
          ((IpHttpServerChannel)channel).SendCrossOriginHeader = configuration.SendCORSHeader;
          break;
        case ServerChannelType.SuperHttp:
          var superHTTPChannel = new IpSuperHttpServerChannel();
          superHTTPChannel.Port = configuration.Port;
          superHTTPChannel.ServePlainHttpRequests = true;
          superHTTPChannel.SendClientAccessPolicyXml = ClientAccessPolicyType.AllowAll;
          superHTTPChannel.SendCrossOriginHeader = configuration.SendCORSHeader;
          channel = superHTTPChannel;
          break;
        case ServerChannelType.Tcp:
          var tcpIndyServerChannel = new IpTcpServerChannel();
          tcpIndyServerChannel.Port = configuration.Port;
          channel = tcpIndyServerChannel;
          break;
        case ServerChannelType.SuperTcp:
          var superTcpServerChannel = new IpSuperTcpServerChannel();
          superTcpServerChannel.Port = configuration.Port;
          channel = superTcpServerChannel;
          break;
        case ServerChannelType.SysHttp:
          var httpSysServerChannel = new HttpSysServerChannel();
          // HTTP.sys channels listen on every host name ("*") through a binding instead of a Port
          // property.
          httpSysServerChannel.Bindings.Add(new HttpSysBinding("*", configuration.Port, false));
          httpSysServerChannel.SendClientAccessPolicyXml = ClientAccessPolicyType.AllowAll;
          httpSysServerChannel.SendCrossOriginHeader = configuration.SendCORSHeader;
          channel = httpSysServerChannel;
          break;
        case ServerChannelType.SysSuperHttp:
          var httpSysSuperHttpServerChannel = new HttpSysSuperHttpServerChannel();
          httpSysSuperHttpServerChannel.Bindings.Add(new HttpSysBinding("*", configuration.Port, false));
          httpSysSuperHttpServerChannel.SendClientAccessPolicyXml = ClientAccessPolicyType.AllowAll;
          httpSysSuperHttpServerChannel.SendCrossOriginHeader = configuration.SendCORSHeader;
          channel = httpSysSuperHttpServerChannel;
          break;
        // A named pipe channel takes no port; the configured port is still stored on the server
        // and used if the channel has a Port property.
        case ServerChannelType.NamedPipe:
          var namedPipeServerChannel = new NamedPipeServerChannel();
          namedPipeServerChannel.Path = configuration.NamedPipePath;
          namedPipeServerChannel.Server = configuration.NamedPipeServer;
          channel = namedPipeServerChannel;
          break;
        default:
          channel = this.CreateCustomServerChannel(configuration);
          break;
      }

      this.ServerChannel = channel;
      this.Port = configuration.Port;
      this.EnableZeroConf = configuration.EnableZeroConf;
    }

    /// <summary>
    /// Creates an array of Message type based on the specified configuration preferences.
    /// </summary>
    private void CreateServerMessages(IList<IServerMessageConfiguration> configuration)
    {
      if (configuration != null)
      {
        foreach (var item in configuration)
        {
          // Adds messages directly, so two with the same dispatcher name are both kept, unlike
          // RegisterServerMessage.
          _serverMessages.Add(this.CreateServerMessage(item));
        }
      }
    }

    /// <summary>
    /// Infers the ServerMessage type based on specified configuration preferences.
    /// </summary>
    private Message CreateServerMessage(IServerMessageConfiguration configuration)
    {
      Message message;
      switch (configuration.MessageType)
      {
        case ServerMessageType.Bin:
          var binMessage = new BinMessage();
          // A positive size limits both the raw and the decompressed message; zero or less turns
          // size enforcement off.
          if (configuration.MaxMessageSize > 0)
          {
            binMessage.MaxMessageSize = configuration.MaxMessageSize;
            binMessage.MaxDecompressedMessageSize = configuration.MaxMessageSize;
          }
          else
          {
            binMessage.EnforceMaxMessageSize = false;
          }
          message = binMessage;
          break;
        case ServerMessageType.SOAP:
          var soapMessage = new SoapMessage();
          soapMessage.SoapMode = configuration.SoapMode;
          message = soapMessage;
          break;
        case ServerMessageType.POST:
          message = new PostMessage();
          break;
        case ServerMessageType.JSON:
          var jsonMessage = new JsonMessage();
          jsonMessage.WrapResult = configuration.JsonWrapResult;
          message = jsonMessage;
          break;
        case ServerMessageType.XmlRpc:
          message = new XmlRpcMessage();
          break;
        default:
          message = this.CreateCustomMessage(configuration);
          break;
      }
      return message;
    }

    /// <summary>
    /// Infers the JavaScriptHttpDispatcher for the server channel based the specified configuration.
    /// </summary>
    private void CreateJavaScriptDispatcher(IJavaScriptDispatcherConfiguration configuration)
    {
      if (configuration == null || !configuration.Enabled)
      {
        JavaScriptDispatcher = null;
        return;
      }

      JavaScriptDispatcher = new JavaScriptHttpDispatcher();
      JavaScriptDispatcher.DefaultFile = configuration.DefaultFile;
      JavaScriptDispatcher.Path = configuration.Path;
      JavaScriptDispatcher.Folder = configuration.Folder;
      JavaScriptDispatcher.ServeFilesFromFolder = configuration.ServeFiles;
      JavaScriptDispatcher.ServeROJavaScript = configuration.ServeROJS;
    }

    /// <summary>
    /// Infers the HttpApiDispatcher for the server channel based the specified configuration.
    /// </summary>
    private void CreateApiDispatcher(IApiDispatcherConfiguration configuration)
    {
      if (configuration == null || !configuration.Enabled)
      {
        ApiDispatcher = null;
        return;
      }

      ApiDispatcher = new HttpApiDispatcher();
      ApiDispatcher.ApiName = configuration.Name;
      ApiDispatcher.ApiVersion = configuration.Version;
      ApiDispatcher.ApiHost = configuration.Host;
      ApiDispatcher.Path = configuration.Path;
    }

    /// <summary>
    /// Infers the EventSinkManager type based on specified configuration preferences.
    /// </summary>
    private void CreateEventSink()
    {
      // Sets the field directly, skipping the active-channel check.
      _eventManager = new EventSinkManager();
    }

    /// <summary>
    /// Infers the SessinoManager and MessageQueueManager type based on specified configuration preferences.
    /// </summary>
    private void CreateSessionManager(ISessionManagerConfiguration configuration)
    {
      SessionManager sessionManager;
      MessageQueueManager queueManager;
      switch (configuration.ManagerType)
      {
        case SessionManagerType.Memory:
          sessionManager = new MemorySessionManager { Timeout = configuration.Timeout };
          queueManager = new MemoryMessageQueueManager();
          break;
        case SessionManagerType.Olympia:
          // One client channel is shared by the session and queue managers;
          // SetOlympiaConnectionState opens and closes it along with the server.
          var olympiaChannel = new IpSuperTcpClientChannel
          {
            Hostname = configuration.OlympiaHost,
            Port = configuration.OlympiaPort
          };

          var sessionServerManager = new OlympiaServerSessionManager
          {
            ApplicationId = configuration.OlympiaApplicationId,
            Channel = olympiaChannel,
            MaxPoolSize = 25
          };
          var queueServerManager = new OlympiaMessageQueueManager
          {
            Channel = olympiaChannel,
            MaxPoolSize = 25
          };
          sessionManager = sessionServerManager;
          queueManager = queueServerManager;
          break;
        default:
          sessionManager = this.CreateCustomSessionManager(configuration);
          queueManager = this.CreateCustomMessageQueue(configuration);
          break;
      }

      // Sets the fields directly, skipping the active-channel check that the property setters
      // perform.
      _sessionManager = sessionManager;
      _messageQueue = queueManager;
    }

    #endregion


    private bool _enableZeroConf;
    private ServerChannel _serverChannel;
    private int _port;
    private SessionManager _sessionManager;
    private EventSinkManager _eventManager;
    private MessageQueueManager _messageQueue;

    private HttpApiDispatcher _apiDispatcher;
    private JavaScriptHttpDispatcher _jsDispatcher;

    private bool _useTLS;
    private X509Certificate2 _certificate;
    private string _certificateFileName;
    private string _certificateSubject;
    private string _certificateThumbprint;
    private string _certificateStore;
  }
}
