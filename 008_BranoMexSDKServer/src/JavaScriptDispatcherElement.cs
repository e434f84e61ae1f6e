/*
 * Maps the JavaScriptDispatcher element's attributes to typed settings and serves as the
 * IJavaScriptDispatcherConfiguration that ConfigurationParser passes through. Apart from enabled,
 * every attribute is optional, so an element with only enabled="true" gets default file
 * index.html, path /js/, folder html, serveFilesFromFolder false and serveROJavaScript true.
 */
using System.Configuration;
namespace BranoMex.SDK.Server
{
    public class JavaScriptDispatcherElement : ConfigurationElement, IJavaScriptDispatcherConfiguration
    {
        private const string PROPERTY_NAME_ENABLED = "enabled";
        private const string PROPERTY_NAME_DEFAULT_FILE = "defaultFile";
        private const string PROPERTY_NAME_PATH = "path";
        private const string PROPERTY_NAME_SERVE_FILES = "serveFilesFromFolder";
        private const string PROPERTY_NAME_FOLDER = "folder";
        private const string PROPERTY_NAME_SERVE_RO_JS = "serveROJavaScript";

        /// <summary>
        /// Required, so leaving enabled out of the element is a configuration error.
        /// </summary>
        [ConfigurationProperty(PROPERTY_NAME_ENABLED, IsRequired = true, DefaultValue = false)]
        public bool Enabled
        {
            get { return (bool)this[PROPERTY_NAME_ENABLED]; }
            set { this[PROPERTY_NAME_ENABLED] = value; }
        }

        [ConfigurationProperty(PROPERTY_NAME_DEFAULT_FILE, IsRequired = false, DefaultValue = "index.html")]
        public string DefaultFile
        {
            get { return (string)this[PROPERTY_NAME_DEFAULT_FILE]; }
            set { this[PROPERTY_NAME_DEFAULT_FILE] = value; }
        }

        [ConfigurationProperty(PROPERTY_NAME_PATH, IsRequired = false, DefaultValue = "/js/")]
        public string Path
        {
            get { return (string)this[PROPERTY_NAME_PATH]; }
            set { this[PROPERTY_NAME_PATH] = value; }
        }

        /// <summary>
        /// The C# name ServeFiles differs from its attribute name serveFilesFromFolder;
        /// configuration files must use the attribute name.
        /// </summary>
        [ConfigurationProperty(PROPERTY_NAME_SERVE_FILES, IsRequired = false, DefaultValue = false)]
        public bool ServeFiles
        {
            get { return (bool)this[PROPERTY_NAME_SERVE_FILES]; }
            set { this[PROPERTY_NAME_SERVE_FILES] = value; }
        }

        [ConfigurationProperty(PROPERTY_NAME_FOLDER, IsRequired = false, DefaultValue = "html")]
        public string Folder
        {
            get { return (string)this[PROPERTY_NAME_FOLDER]; }
            set { this[PROPERTY_NAME_FOLDER] = value; }
        }

        /// <summary>
        /// ServeROJS likewise reads the serveROJavaScript attribute, and it is the only flag in
        /// this element that defaults to true.
        /// </summary>
        [ConfigurationProperty(PROPERTY_NAME_SERVE_RO_JS, IsRequired = false, DefaultValue = true)]
        public bool ServeROJS
        {
            get { return (bool)this[PROPERTY_NAME_SERVE_RO_JS]; }
            set { this[PROPERTY_NAME_SERVE_RO_JS] = value; }
        }
    }
}
