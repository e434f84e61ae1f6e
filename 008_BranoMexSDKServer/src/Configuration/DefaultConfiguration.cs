/*
 * Supplies hard-coded configuration to use in place of App.config values:
 * DefaultServerConfiguration combines one default channel, a single default message and a memory
 * session manager. Several values differ from the ConfigurationElement defaults, so behaviour
 * changes depending on whether settings come from here or from an empty XML element.
 */
using System;
using System.Collections.Generic;

namespace BranoMex.SDK.Server.Configuration {
  sealed class DefaultServerChannelConfiguration : IServerChannelConfiguration {
    #region Properties
    public ServerChannelType ChannelType { get { return ServerChannelType.Http; }}
    public int Port { get { return 8099; }}
    public bool EnableZeroConfSupport { get { return false; }}
    /// <summary>
    /// ServerChannelElement defaults both header flags to false, but these defaults send them.
    /// </summary>
    public bool SendClientAccessPolicyXml { get { return true; } }
    public bool SendCORSHeader { get { return true; } }
    /// <summary>
    /// Empty pipe values, whereas ServerChannelElement defaults to "DefaultServer" and ".".
    /// </summary>
    public string NamedPipePath { get { return String.Empty; } }
    public string NamedPipeServer { get { return String.Empty; } }
    #endregion
  }

  sealed class DefaultSessionManagerConfiguration : ISessionManagerConfiguration {
    #region Properties
    public SessionManagerType ManagerType { get { return SessionManagerType.Memory; } }
    public int Timeout { get { return 600; } }
    /// <summary>
    /// A fresh Guid is generated on every read, so two reads of ApplicationId do not match; read it
    /// once and keep it if a stable id is needed.
    /// </summary>
    public Guid ApplicationId { get { return Guid.NewGuid(); } }
    public string OlympiaHost { get { return "127.0.0.1"; } }
    public int OlympiaPort { get { return 8011; } }
    #endregion
  }

  sealed class DefaultMessageConfiguration : IServerMessageConfiguration {
    #region Properties
    public ServerMessageType MessageType { get { return ServerMessageType.Bin; } }
    public string AesPassword { get { return String.Empty; } }
    /// <summary>
    /// 5*1024*1024 = 5242880, the same number as ServerMessageElement's declared default.
    /// </summary>
    public int MaxMessageSize { get { return 5*1024*1024; } }
    public bool WrapResult { get { return false; } }
    public SoapMode SoapMode { get { return SoapMode.DocumentLiteral; } }
    #endregion
  }

  sealed class DefaultServerConfiguration : IServerConfiguration {
    #region Fields
    private readonly IServerChannelConfiguration fServerChannel;
    private readonly IList<IServerMessageConfiguration> fMessages;
    private readonly ISessionManagerConfiguration fSessionManager;
    #endregion

    public DefaultServerConfiguration() {
      this.fServerChannel = new DefaultServerChannelConfiguration();
      // A mutable List, unlike the parser's read-only wrapper, so callers can add message
      // configurations to this instance.
      this.fMessages = new List<IServerMessageConfiguration>();
      this.fMessages.Add(new DefaultMessageConfiguration());
      this.fSessionManager = new DefaultSessionManagerConfiguration();
    }

    #region Properties
    public IServerChannelConfiguration ServerChannel {get{return this.fServerChannel;}}
    public IList<IServerMessageConfiguration> ServerMessages {get{return this.fMessages;}}
    public ISessionManagerConfiguration SessionManager {get{return this.fSessionManager;}}
    /// <summary>
    /// Null, whereas the parsed configuration carries the section's dispatcher element.
    /// </summary>
    public IJavaScriptDispatcherConfiguration JavaScriptDispatcher{ get { return null; } }
    #endregion
  }
}
