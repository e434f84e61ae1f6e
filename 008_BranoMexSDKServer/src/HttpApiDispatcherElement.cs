/*
 * Binds the HttpApiDispatcher element's attributes (enabled, host, path, name, version) to typed
 * properties through the base ConfigurationElement indexer, and serves directly as the
 * IApiDispatcherConfiguration that ConfigurationParser passes on.
 */
using System.Configuration;

namespace BranoMex.SDK.Server
{
    public class HttpApiDispatcherElement : ConfigurationElement, IApiDispatcherConfiguration
    {
        private const string PROPERTY_ENABLED = "enabled";
        private const string PROPERTY_HOST = "host";
        private const string PROPERTY_PATH = "path";
        private const string PROPERTY_NAME = "name";
        private const string PROPERTY_VERSION = "version";

        /// <summary>
        /// Marked required, so the configuration system reports an error when an HttpApiDispatcher
        /// element omits enabled.
        /// </summary>
        [ConfigurationProperty(PROPERTY_ENABLED, IsRequired = true, DefaultValue = false)]
        public bool Enabled
        {
            get { return (bool)this[PROPERTY_ENABLED]; }
            set { this[PROPERTY_ENABLED] = value; }
        }

        /// <summary>
        /// Host, path, name and version are all optional and declare no default value.
        /// </summary>
        [ConfigurationProperty(PROPERTY_HOST, IsRequired = false)]
        public string Host
        {
            get { return (string)this[PROPERTY_HOST]; }
            set { this[PROPERTY_HOST] = value; }
        }

        [ConfigurationProperty(PROPERTY_PATH, IsRequired = false)]
        public string Path
        {
            get { return (string)this[PROPERTY_PATH]; }
            set { this[PROPERTY_PATH] = value; }
        }

        [ConfigurationProperty(PROPERTY_NAME, IsRequired = false)]
        public string Name
        {
            get { return (string)this[PROPERTY_NAME]; }
            set { this[PROPERTY_NAME] = value; }
        }

        [ConfigurationProperty(PROPERTY_VERSION, IsRequired = false)]
        public string Version
        {
            get { return (string)this[PROPERTY_VERSION]; }
            set { this[PROPERTY_VERSION] = value; }
        }
    }
}
