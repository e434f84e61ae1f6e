/*
 * Holds the JavaScript dispatcher settings as three strings and three flags in mutable fields. The
 * constructor fills them all, and read-write properties expose them without any checks. The
 * network server configuration builds one with every flag set to false.
 */
namespace BranoMex.SDK.Server {
    public class JavaScriptDispatcherConfiguration : IJavaScriptDispatcherConfiguration {

        private bool m_enabled;
        private string m_defaultFile;
        private string m_path;
        private string m_folder;
        private bool m_serveFiles;
        private bool m_serveROJS;

        #region Construction

        /// <summary>
        /// Arguments map by position to fields, and serveFiles and serveROJS are separate flags
        /// that nothing ties to Enabled.
        /// </summary>
        public JavaScriptDispatcherConfiguration(bool enabled, string defaultFile, string path, string folder, bool serveFiles, bool serveROJS) {
            m_enabled = enabled;
            m_defaultFile = defaultFile;
            m_path = path;
            m_folder = folder;
            m_serveFiles = serveFiles;
            m_serveROJS = serveROJS;
        }

        #endregion

        #region Properties

        public bool Enabled {
            get { return m_enabled; }
            set { m_enabled = value; }
        }

        public string DefaultFile {
            get { return m_defaultFile; }
            set { m_defaultFile = value; }
        }

        public string Path {
            get { return m_path; }
            set { m_path = value; }
        }

        public string Folder {
            get { return m_folder; }
            set { m_folder = value; }
        }

        /// <summary>
        /// Changing this does not alter Folder or DefaultFile, because each property is stored and
        /// set independently.
        /// </summary>
        public bool ServeFiles {
            get { return m_serveFiles; }
            set { m_serveFiles = value; }
        }

        public bool ServeROJS {
            get { return m_serveROJS; }
            set { m_serveROJS = value; }
        }

        #endregion

    }
}
