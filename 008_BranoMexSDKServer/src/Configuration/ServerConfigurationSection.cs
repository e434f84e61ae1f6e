/*
 * Exposes the ServerConfiguration section of the application config file as typed child elements,
 * which ConfigurationParser reads. Only ServerChannel is required. The other three children, when
 * absent from the XML, still come back as element instances holding their declared defaults rather
 * than null.
 */
using System.Configuration;

namespace BranoMex.SDK.Server.Configuration {
  /// <summary>
  /// Represents the ServerConfiguration xml config in App.config
  /// </summary>
  public class ServerConfigurationSection : ConfigurationSection {
    private const string SECTION_NAME = "ServerConfiguration";
    private const string PROPERTY_NAME_SESSION_MANAGER = "SessionManager";
    private const string PROPERTY_NAME_SERVER_CHANNEL = "ServerChannel";
    private const string PROPERTY_NAME_SERVER_MESSAGES = "ServerMessages";
    private const string PROPERTY_NAME_JS_DISPATCHER = "JavaScriptDispatcher";

    /// <summary>
    /// Gets the XML configuration stored in App.Config
    /// </summary>
    public static ServerConfigurationSection Instance {
      // GetSection returns null when no section with this name is declared, which
      // ConfigurationParser.Parse turns into a ConfigurationErrorsException; a section declared
      // with another handler type makes this cast throw.
      get { return (ServerConfigurationSection) ConfigurationManager.GetSection(SECTION_NAME); }
    }

    #region Properties
    /// <summary>
    /// The SessionManager configuration
    /// </summary>
    [ConfigurationProperty(PROPERTY_NAME_SESSION_MANAGER, IsRequired = false)]
    public SessionManagerElement SessionManager {
      get { return (SessionManagerElement) this[PROPERTY_NAME_SESSION_MANAGER]; }
      set { this[PROPERTY_NAME_SESSION_MANAGER] = value;  }
    }

    /// <summary>
    /// The ServerChannel configuration
    /// </summary>
    [ConfigurationProperty(PROPERTY_NAME_SERVER_CHANNEL, IsRequired = true)]
    public ServerChannelElement ServerChannel {
      // A missing ServerChannel element makes the section fail to load, because the property is
      // marked required.
      get { return (ServerChannelElement) this[PROPERTY_NAME_SERVER_CHANNEL]; }
      set { this[PROPERTY_NAME_SERVER_CHANNEL] = value;  }
    }

    /// <summary>
    /// The ServerMessages configuration
    /// </summary>
    [ConfigurationProperty(PROPERTY_NAME_SERVER_MESSAGES, IsRequired = false)]
    public ServerMessageCollection ServerMessages {
      get { return (ServerMessageCollection) this[PROPERTY_NAME_SERVER_MESSAGES]; }
      set { this[PROPERTY_NAME_SERVER_MESSAGES] = value; }
    }
    
    /// <summary>
    /// The JavaScriptDispatcher configuration
    /// </summary>
    [ConfigurationProperty(PROPERTY_NAME_JS_DISPATCHER, IsRequired = false)]
    public JavaScriptDispatcherElement JavaScriptDispatcher {
      get { return (JavaScriptDispatcherElement) this[PROPERTY_NAME_JS_DISPATCHER]; }
      set { this[PROPERTY_NAME_JS_DISPATCHER] = value; }
    }
    #endregion
  }  
}
