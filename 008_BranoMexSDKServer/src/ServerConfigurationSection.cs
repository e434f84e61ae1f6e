/*
 * Root configuration section named ServerConfiguration, with optional child elements
 * ServerChannel, SslOptions, ServerMessages, SessionManager, JavaScriptDispatcher and
 * HttpApiDispatcher. Instance fetches it from the application configuration through
 * ConfigurationManager. ConfigurationParser.Parse then turns the result into an
 * INetworkServerConfiguration with defaults filled in.
 */
using System.Configuration;

namespace BranoMex.SDK.Server
{
    public class ServerConfigurationSection : ConfigurationSection
    {
        /// <summary>
        /// Each read calls ConfigurationManager.GetSection, which returns null when no
        /// ServerConfiguration section is declared; the cast throws InvalidCastException if that
        /// name is registered with another section type.
        /// </summary>
        public static ServerConfigurationSection Instance
        {
            get { return (ServerConfigurationSection) ConfigurationManager.GetSection(SECTION_NAME); }
        }

        /// <summary>
        /// Must match the section name declared under configSections in the application
        /// configuration file.
        /// </summary>
        private const string SECTION_NAME = "ServerConfiguration";
        private const string PROPERTY_NAME_SERVER_CHANNEL = "ServerChannel";
        private const string PROPERTY_NAME_SSL_OPTIONS = "SslOptions";
        private const string PROPERTY_NAME_SERVER_MESSAGES = "ServerMessages";
        private const string PROPERTY_NAME_SESSION_MANAGER = "SessionManager";
        private const string PROPERTY_NAME_JS_DISPATCHER = "JavaScriptDispatcher";
        private const string PROPERTY_NAME_HTTP_API_DISPATCHER = "HttpApiDispatcher";

        [ConfigurationProperty(PROPERTY_NAME_SERVER_CHANNEL, IsRequired = false)]
        public ServerChannelElement ServerChannel
        {
            get { return (ServerChannelElement)this[PROPERTY_NAME_SERVER_CHANNEL]; }
            set { this[PROPERTY_NAME_SERVER_CHANNEL] = value; }
        }

        [ConfigurationProperty(PROPERTY_NAME_SSL_OPTIONS, IsRequired = false)]
        public SslOptionsElement SslOptions
        {
            get { return (SslOptionsElement)this[PROPERTY_NAME_SSL_OPTIONS]; }
            set { this[PROPERTY_NAME_SSL_OPTIONS] = value; }
        }

        /// <summary>
        /// A collection element; ConfigurationParser reads each entry as a ServerMessageElement and
        /// substitutes one default binary message when the collection is empty.
        /// </summary>
        [ConfigurationProperty(PROPERTY_NAME_SERVER_MESSAGES, IsRequired = false)]
        public ServerMessageCollection ServerMessages
        {
            get { return (ServerMessageCollection)this[PROPERTY_NAME_SERVER_MESSAGES]; }
            set { this[PROPERTY_NAME_SERVER_MESSAGES] = value; }
        }

        [ConfigurationProperty(PROPERTY_NAME_SESSION_MANAGER, IsRequired = false)]
        public SessionManagerElement SessionManager
        {
            get { return (SessionManagerElement)this[PROPERTY_NAME_SESSION_MANAGER]; }
            set { this[PROPERTY_NAME_SESSION_MANAGER] = value; }
        }

        [ConfigurationProperty(PROPERTY_NAME_JS_DISPATCHER, IsRequired = false)]
        public JavaScriptDispatcherElement JavaScriptDispatcher
        {
            get { return (JavaScriptDispatcherElement)this[PROPERTY_NAME_JS_DISPATCHER]; }
            set { this[PROPERTY_NAME_JS_DISPATCHER] = value; }
        }

        [ConfigurationProperty(PROPERTY_NAME_HTTP_API_DISPATCHER, IsRequired = false)]
        public HttpApiDispatcherElement HttpApiDispatcher
        {
            get { return (HttpApiDispatcherElement)this[PROPERTY_NAME_HTTP_API_DISPATCHER]; }
            set { this[PROPERTY_NAME_HTTP_API_DISPATCHER] = value; }
        }
    }
}
