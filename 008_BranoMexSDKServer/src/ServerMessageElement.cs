/*
 * One entry of the ServerMessages collection, describing a message format by its type together
 * with its password, maximum size, JSON result wrapping and SOAP mode. Type and soapMode are
 * stored as strings and exposed as enums through EnumParser, falling back to Bin and
 * DocumentLiteral.
 */
using System.Configuration;

namespace BranoMex.SDK.Server
{
    public class ServerMessageElement : ConfigurationElement, IServerMessageConfiguration
    {
        private const string PROPERTY_NAME_TYPE = "type";
        private const string PROPERTY_NAME_PASSWORD = "password";
        private const string PROPERTY_NAME_MAX_MESSAGE_SIZE = "maxMessageSize";
        private const string PROPERTY_NAME_WRAP_RESULT = "wrapResult";
        private const string PROPERTY_NAME_MODE = "soapMode";

        /// <summary>
        /// An unrecognised type string reads as Bin; "bin" and "BIN" both parse to Bin because the
        /// match ignores case.
        /// </summary>
        public ServerMessageType MessageType
        {
            get { return EnumParser.Parse<ServerMessageType>(Type, ServerMessageType.Bin); }
            set { Type = value.ToString(); }
        }

        /// <summary>
        /// Required and the key of the entry, so every message element must name its type.
        /// </summary>
        [ConfigurationProperty(PROPERTY_NAME_TYPE, IsRequired = true, IsKey = true)]
        public string Type
        {
            get { return (string) this[PROPERTY_NAME_TYPE]; }
            set { this[PROPERTY_NAME_TYPE] = value; }
        }
        
        /// <summary>
        /// The attribute is called password even though the property is AesPassword.
        /// </summary>
        [ConfigurationProperty(PROPERTY_NAME_PASSWORD, IsRequired = false, DefaultValue = "")]
        public string AesPassword
        {
            get { return (string)this[PROPERTY_NAME_PASSWORD]; }
            set { this[PROPERTY_NAME_PASSWORD] = value; }
        }
        
        /// <summary>
        /// 5242880 is 5 × 1024 × 1024, the same limit as DefaultMessageConfiguration.
        /// </summary>
        [ConfigurationProperty(PROPERTY_NAME_MAX_MESSAGE_SIZE, IsRequired = false, DefaultValue = 5242880)]
        public int MaxMessageSize
        {
            get { return (int)this[PROPERTY_NAME_MAX_MESSAGE_SIZE]; }
            set { this[PROPERTY_NAME_MAX_MESSAGE_SIZE] = value; }
        }
        
        [ConfigurationProperty(PROPERTY_NAME_WRAP_RESULT, IsRequired = false, DefaultValue = false)]
        public bool JsonWrapResult
        {
            get { return (bool)this[PROPERTY_NAME_WRAP_RESULT]; }
            set { this[PROPERTY_NAME_WRAP_RESULT] = value; }
        }

        public SoapMode SoapMode
        {
            get { return EnumParser.Parse<SoapMode>(Mode, SoapMode.DocumentLiteral); }
            set { Mode = value.ToString(); }
        }

        /// <summary>
        /// The string default matches the enum fallback, so an absent soapMode and an unparsable
        /// one both give DocumentLiteral.
        /// </summary>
        [ConfigurationProperty(PROPERTY_NAME_MODE, IsRequired = false, DefaultValue = "DocumentLiteral")]
        public string Mode
        {
            get { return (string)this[PROPERTY_NAME_MODE]; }
            set { this[PROPERTY_NAME_MODE] = value; }
        }
    }
}
