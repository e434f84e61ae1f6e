/*
 * Maps the ServerChannel XML element onto IServerChannelConfiguration. Raw attributes are read and
 * written through the ConfigurationElement indexer under the string keys declared at the top. The
 * configuration system applies the declared defaults and validators when the section loads.
 * ChannelType is not an XML attribute itself; it is derived from the Type string on each read.
 */
using System.Configuration;
using System;

namespace BranoMex.SDK.Server.Configuration {
  /// <summary>
  /// Provides access to the ServerChannel element of a ServerConfiguration section
  /// </summary>
  public class ServerChannelElement : ConfigurationElement, IServerChannelConfiguration {
    private const string PROPERTY_NAME_TYPE = "type";
    private const string PROPERTY_NAME_PORT = "port";
    private const string PROPERTY_NAME_CAP_ZEROCONF_SUPPORT = "enableZeroConf";
    private const string PROPERTY_NAME_CAP_XML = "sendClientAccessPolicyXml";
    private const string PROPERTY_NAME_CORS_HEADER = "sendCORSHeader";
    private const string PROPERTY_NAME_NP_SERVER = "namedPipeServer";
    private const string PROPERTY_NAME_PATH = "namedPipePath";
    #region IServerChannelConfiguration Members
    /// <summary>
    /// The server channel type
    /// </summary>
    public ServerChannelType ChannelType {
      // Case is ignored and Http is the fallback: "HTTP" and "http" both give Http, and an
      // unrecognised string also gives Http instead of failing.
      get { return EnumParser.Parse<ServerChannelType>(this.Type, ServerChannelType.Http); }
    }
    #endregion

    #region Properties
    /// <summary>
    /// Required, so a ServerChannel element without a type attribute fails when the section loads;
    /// ConfigurationParser additionally rejects an empty value.
    /// </summary>
    [ConfigurationProperty(PROPERTY_NAME_TYPE, IsRequired = true, IsKey = true, IsDefaultCollection = false)]
    public string Type {
      get { return (string) this[PROPERTY_NAME_TYPE]; }      
      set { this[PROPERTY_NAME_TYPE] = value; }
    }

    /// <summary>
    /// Values outside 1 to 65535 make the configuration system throw when the section loads; the
    /// default 8099 lies inside that range.
    /// </summary>
    [ConfigurationProperty(PROPERTY_NAME_PORT, IsRequired = false, DefaultValue= 8099)]
    [IntegerValidator(MinValue = 1, MaxValue = 65535)]
    public int Port {
      get { return (int) this[PROPERTY_NAME_PORT]; }      
      set { this[PROPERTY_NAME_PORT] = value; }
    }

    [ConfigurationProperty(PROPERTY_NAME_CAP_ZEROCONF_SUPPORT, IsRequired = false, DefaultValue= false)]
    public bool EnableZeroConfSupport {
      get { return (bool) this[PROPERTY_NAME_CAP_ZEROCONF_SUPPORT]; }
      set { this[PROPERTY_NAME_CAP_ZEROCONF_SUPPORT] = value; }
    }

    [ConfigurationProperty(PROPERTY_NAME_CAP_XML, IsRequired = false, DefaultValue = false)]
    public bool SendClientAccessPolicyXml {
      get { return (bool) this[PROPERTY_NAME_CAP_XML]; }
      set { this[PROPERTY_NAME_CAP_XML] = value; }
    }

    [ConfigurationProperty(PROPERTY_NAME_CORS_HEADER, IsRequired = false, DefaultValue= false)]
    public bool SendCORSHeader {
      get { return (bool) this[PROPERTY_NAME_CORS_HEADER]; }      
      set { this[PROPERTY_NAME_CORS_HEADER] = value; }
    }

    [ConfigurationProperty(PROPERTY_NAME_PATH, IsRequired = false, DefaultValue = "DefaultServer")]
    public string NamedPipePath {
      get { return (string) this[PROPERTY_NAME_PATH]; }      
      set { this[PROPERTY_NAME_PATH] = value; }
    }

    [ConfigurationProperty(PROPERTY_NAME_NP_SERVER, IsRequired = false, DefaultValue = ".")]
    public string NamedPipeServer {
      get { return (string) this[PROPERTY_NAME_NP_SERVER]; }      
      set { this[PROPERTY_NAME_NP_SERVER] = value; }
    }
    #endregion
  }
}
