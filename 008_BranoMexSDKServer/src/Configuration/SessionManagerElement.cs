/*
 * Maps the SessionManager XML element onto ISessionManagerConfiguration, reading attributes
 * through the ConfigurationElement indexer with declared defaults. ManagerType is derived from the
 * Type string and falls back to Memory for names EnumParser cannot match. ConfigurationParser
 * treats an empty Type as no session manager at all.
 */
using System;
using System.Configuration;

namespace BranoMex.SDK.Server.Configuration {
  /// <summary>
  /// Provides access to the SessionManager block of a ServerConfiguration section
  /// </summary>
  public class SessionManagerElement : ConfigurationElement, ISessionManagerConfiguration {
    private const string PROPERTY_NAME_TYPE = "type";
    private const string PROPERTY_NAME_TIMEOUT = "timeout";
    private const string PROPERTY_NAME_OLYMPIA_ID = "id";
    private const string PROPERTY_NAME_OLYMPIA_PORT = "olympiaPort";
    private const string PROPERTY_NAME_OLYMPIA_HOST = "olympiaHost";

    #region ISessionManagerConfiguration Members
    /// <summary>
    /// The SessionManager type
    /// </summary>
    public SessionManagerType ManagerType {
      get { return EnumParser.Parse<SessionManagerType>(this.Type, SessionManagerType.Memory); }
    }
    #endregion

    #region Properties
    [ConfigurationProperty(PROPERTY_NAME_TYPE, IsRequired = true)]
    public string Type {
      get { return (string) this[PROPERTY_NAME_TYPE]; }      
      set { this[PROPERTY_NAME_TYPE] = value; }
    }

    /// <summary>
    /// No validator is declared, so any int, including zero or negative, loads as given; the
    /// default is 600.
    /// </summary>
    [ConfigurationProperty(PROPERTY_NAME_TIMEOUT, IsRequired = false, DefaultValue= 600)]
    public int Timeout {
      get { return (int) this[PROPERTY_NAME_TIMEOUT]; }      
      set { this[PROPERTY_NAME_TIMEOUT] = value; }
    }

    [ConfigurationProperty(PROPERTY_NAME_OLYMPIA_ID, IsRequired = false)]
    public Guid ApplicationId {
      // No DefaultValue is declared for the id attribute, unlike
      // DefaultSessionManagerConfiguration, which makes a new Guid on each read.
      get { return (Guid) this[PROPERTY_NAME_OLYMPIA_ID]; }      
      set { this[PROPERTY_NAME_OLYMPIA_ID] = value; }
    }

    [ConfigurationProperty(PROPERTY_NAME_OLYMPIA_HOST, IsRequired = false, DefaultValue = "127.0.0.1")]
    public string OlympiaHost {
      get { return (string) this[PROPERTY_NAME_OLYMPIA_HOST]; }      
      set { this[PROPERTY_NAME_OLYMPIA_HOST] = value; }
    }

    [ConfigurationProperty(PROPERTY_NAME_OLYMPIA_PORT, IsRequired = false, DefaultValue = 8011)]
    [IntegerValidator(MinValue = 1, MaxValue = 65535)]
    public int OlympiaPort {
      // Checked against 1 to 65535 when the section loads, like the channel port.
      get { return (int) this[PROPERTY_NAME_OLYMPIA_PORT]; }      
      set { this[PROPERTY_NAME_OLYMPIA_PORT] = value; }
    }
    #endregion
  }
}
