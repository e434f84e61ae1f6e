/*
 * Maps one ServerMessage XML element onto IServerMessageConfiguration. Type is the required key
 * that ServerMessageCollection uses. The enum-valued members MessageType and SoapMode are computed
 * from stored strings through EnumParser, so a misspelt value falls back to a default instead of
 * failing the load.
 */
using System.Configuration;
using System;

namespace BranoMex.SDK.Server.Configuration {
  /// <summary>
  /// Represents a ServerMessage element
  /// </summary>
  public class ServerMessageElement : ConfigurationElement, IServerMessageConfiguration {
    private const string PROPERTY_NAME_TYPE = "type";
    private const string PROPERTY_NAME_PASSWORD = "password";
    private const string PROPERTY_NAME_MAX_MESSAGE_SIZE = "maxMessageSize";
    private const string PROPERTY_NAME_WRAP_RESULT = "wrapResult"; 
    private const string PROPERTY_NAME_MODE = "soapMode";
    
    #region IServerMessageConfiguration Members

    /// <summary>
    /// The server message type
    /// </summary>
    public ServerMessageType MessageType {
      // Case is ignored, so "bin" yields Bin, and any name that does not match gives Bin as well.
      get { return EnumParser.Parse<ServerMessageType>(this.Type, ServerMessageType.Bin); }
    }
    #endregion

    #region Properties
    [ConfigurationProperty(PROPERTY_NAME_TYPE, IsRequired = true, IsKey = true)]
    public string Type {
      get { return (string) this[PROPERTY_NAME_TYPE]; }      
      set { this[PROPERTY_NAME_TYPE] = value; }
    }


    [ConfigurationProperty(PROPERTY_NAME_PASSWORD, IsRequired = false, DefaultValue = "")]
    public string AesPassword {
      get { return (string) this[PROPERTY_NAME_PASSWORD]; }      
      set { this[PROPERTY_NAME_PASSWORD] = value; }
    }

    /// <summary>
    /// 5242880 equals 5*1024*1024, matching DefaultMessageConfiguration; no validator is declared,
    /// so zero or negative values load unchanged.
    /// </summary>
    [ConfigurationProperty(PROPERTY_NAME_MAX_MESSAGE_SIZE, IsRequired = false, DefaultValue = 5242880)]
    public int MaxMessageSize {
      get { return (int) this[PROPERTY_NAME_MAX_MESSAGE_SIZE]; }      
      set { this[PROPERTY_NAME_MAX_MESSAGE_SIZE] = value; }
    }

    [ConfigurationProperty(PROPERTY_NAME_WRAP_RESULT, IsRequired = false, DefaultValue = false)]
    public bool WrapResult {
      get { return (bool) this[PROPERTY_NAME_WRAP_RESULT]; }      
      set { this[PROPERTY_NAME_WRAP_RESULT] = value; }
    }

    public SoapMode SoapMode {
      // Mode is kept as a string attribute; an absent attribute gives "DocumentLiteral", and an
      // unparsable one also falls back to DocumentLiteral.
      get { return EnumParser.Parse<SoapMode>(this.Mode, SoapMode.DocumentLiteral); }
    }
    
    [ConfigurationProperty(PROPERTY_NAME_MODE, IsRequired = false, DefaultValue = "DocumentLiteral")]
    public string Mode {
      get { return (string) this[PROPERTY_NAME_MODE]; }      
      set { this[PROPERTY_NAME_MODE] = value; }
    }
    #endregion
  }
}
