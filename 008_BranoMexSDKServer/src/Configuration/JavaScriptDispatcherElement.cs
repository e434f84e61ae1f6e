using System.Configuration;

namespace BranoMex.SDK.Server.Configuration {
  /// <summary>
  /// Provides access to the JavaScriptDispatcher element of a ServerConfiguration section
  /// </summary>
  public class JavaScriptDispatcherElement : ConfigurationElement, IJavaScriptDispatcherConfiguration {
    /// <summary>
    /// These names are the XML attribute names read from the config file; renaming one breaks
    /// existing config files.
    /// </summary>
    private const string PROPERTY_NAME_ENABLED = "enabled";
    private const string PROPERTY_NAME_DEFAULT_FILE = "defaultFile";
    private const string PROPERTY_NAME_PATH = "path";
    private const string PROPERTY_NAME_SERVE_FILES = "serveFilesFromFolder";
    private const string PROPERTY_NAME_FOLDER = "folder";
    private const string PROPERTY_NAME_SERVE_RO_JS = "serveROJavaScript";
    #region IJavaScriptDispatcherConfiguration Members
    /// <summary>
    /// Indicates whether the JavaScriptDispatcher should be enabled
    /// </summary>
    [ConfigurationProperty(PROPERTY_NAME_ENABLED, IsRequired = true, DefaultValue = false)]
    public bool Enabled {
      get { return (bool) this[PROPERTY_NAME_ENABLED]; }
      set { this[PROPERTY_NAME_ENABLED] = value; }
    }

    /// <summary>
    /// The default file to serve for a default request without a specified file path
    /// </summary>
    [ConfigurationProperty(PROPERTY_NAME_DEFAULT_FILE, IsRequired = false, DefaultValue = "index.html")]
    public string DefaultFile {
      get { return (string) this[PROPERTY_NAME_DEFAULT_FILE]; }
      set { this[PROPERTY_NAME_DEFAULT_FILE] = value; }
    }

    /// <summary>
    /// The path to the ROJavascript dispatcher
    /// </summary>
    [ConfigurationProperty(PROPERTY_NAME_PATH, IsRequired = false, DefaultValue = "/js/")]
    public string Path {
      get { return (string) this[PROPERTY_NAME_PATH]; }
      set { this[PROPERTY_NAME_PATH] = value; }
    }

    /// <summary>
    /// Whether to serve any physical files on disk from the folder specifed in the ServerSideJavaScript folder
    /// </summary>
    [ConfigurationProperty(PROPERTY_NAME_SERVE_FILES, IsRequired = false, DefaultValue = false)]
    public bool ServeFilesFromFolder {
      get { return (bool) this[PROPERTY_NAME_SERVE_FILES]; }
      set { this[PROPERTY_NAME_SERVE_FILES] = value; }
    }

    /// <summary>
    /// The folder to use other files from if serveFilesFromFolder enabled
    /// </summary>
    [ConfigurationProperty(PROPERTY_NAME_FOLDER, IsRequired = false, DefaultValue = "html")]
    public string Folder {
      get { return (string) this[PROPERTY_NAME_FOLDER]; }
      set { this[PROPERTY_NAME_FOLDER] = value; }
    }

    /// <summary>
    /// Whether to serve the ROJavascript library for the JavaScriptDispatcher
    /// </summary>
    [ConfigurationProperty(PROPERTY_NAME_SERVE_RO_JS, IsRequired = false, DefaultValue = true)]
    public bool ServeROJavaScript {
      get { return (bool) this[PROPERTY_NAME_SERVE_RO_JS]; }
      set { this[PROPERTY_NAME_SERVE_RO_JS] = value; }
    }
    #endregion
  }
}
