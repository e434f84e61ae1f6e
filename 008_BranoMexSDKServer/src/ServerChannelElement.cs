/*
 * Reads the ServerChannel element into IServerChannelConfiguration, keeping the channel type as a
 * raw string attribute and exposing it as ServerChannelType through EnumParser. Port is validated
 * to 1–65535 with default 8099; the two header flags default to false, and the named pipe settings
 * default to path "DefaultServer" on server ".". ConfigurationParser hands this element on
 * unchanged as the server channel.
 */
using System;
using System.Configuration;

namespace BranoMex.SDK.Server
{
    public class ServerChannelElement : ConfigurationElement, IServerChannelConfiguration
    {
        private const string PROPERTY_NAME_TYPE = "type";
        private const string PROPERTY_NAME_PORT = "port";
        private const string PROPERTY_NAME_CAP_ZEROCONF_SUPPORT = "enableZeroConf";
        private const string PROPERTY_NAME_CAP_XML = "sendClientAccessPolicyXml";
        private const string PROPERTY_NAME_CORS_HEADER = "sendCORSHeader";
        private const string PROPERTY_NAME_NP_SERVER = "namedPipeServer";
        private const string PROPERTY_NAME_PATH = "namedPipePath";

        /// <summary>
        /// Parsed on every read: "http" and "HTTP" both give Http, and a missing, empty or unknown
        /// type also falls back to Http without an error. The setter stores the enum name, so Http
        /// is written as "Http".
        /// </summary>
        public ServerChannelType ChannelType
        {
            get { return EnumParser.Parse<ServerChannelType>(Type, ServerChannelType.Http); }
            set { Type = value.ToString(); }
        }

        /// <summary>
        /// Not required and has no default, so an element without type still loads and ChannelType
        /// reports Http.
        /// </summary>
        [ConfigurationProperty(PROPERTY_NAME_TYPE, IsRequired = false, IsKey = true, IsDefaultCollection = false)]
        public string Type
        {
            get { return (string)this[PROPERTY_NAME_TYPE]; }
            set { this[PROPERTY_NAME_TYPE] = value; }
        }

        /// <summary>
        /// IntegerValidator rejects ports outside 1–65535 when the value is loaded or set.
        /// </summary>
        [ConfigurationProperty(PROPERTY_NAME_PORT, IsRequired = false, DefaultValue = 8099)]
        [IntegerValidator(MinValue = 1, MaxValue = 65535)]
        public int Port
        {
            get { return (int)this[PROPERTY_NAME_PORT]; }
            set { this[PROPERTY_NAME_PORT] = value; }
        }

        [ConfigurationProperty(PROPERTY_NAME_CAP_ZEROCONF_SUPPORT, IsRequired = false, DefaultValue = false)]
        public bool EnableZeroConf
        {
            get { return (bool)this[PROPERTY_NAME_CAP_ZEROCONF_SUPPORT]; }
            set { this[PROPERTY_NAME_CAP_ZEROCONF_SUPPORT] = value; }
        }

        [ConfigurationProperty(PROPERTY_NAME_CAP_XML, IsRequired = false, DefaultValue = false)]
        public bool SendClientAccessPolicyXml
        {
            get { return (bool)this[PROPERTY_NAME_CAP_XML]; }
            set { this[PROPERTY_NAME_CAP_XML] = value; }
        }

        [ConfigurationProperty(PROPERTY_NAME_CORS_HEADER, IsRequired = false, DefaultValue = false)]
        public bool SendCORSHeader
        {
            get { return (bool)this[PROPERTY_NAME_CORS_HEADER]; }
            set { this[PROPERTY_NAME_CORS_HEADER] = value; }
        }

        [ConfigurationProperty(PROPERTY_NAME_PATH, IsRequired = false, DefaultValue = "DefaultServer")]
        public string NamedPipePath
        {
            get { return (string)this[PROPERTY_NAME_PATH]; }
            set { this[PROPERTY_NAME_PATH] = value; }
        }

        [ConfigurationProperty(PROPERTY_NAME_NP_SERVER, IsRequired = false, DefaultValue = ".")]
        public string NamedPipeServer
        {
            get { return (string)this[PROPERTY_NAME_NP_SERVER]; }
            set { this[PROPERTY_NAME_NP_SERVER] = value; }
        }
    }
}
