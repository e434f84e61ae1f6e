/*
 * Holds five settings as plain mutable fields, which the constructor fills and read-write
 * properties expose, with no validation or derived values. The network server configuration
 * creates one that is disabled and has the path "/api".
 */
using System;


namespace BranoMex.SDK.Server {
    public class ApiDispatcherConfiguration : IApiDispatcherConfiguration {

        private bool m_enabled;
        private string m_host;
        private string m_path;
        private string m_name;
        private string m_version;

        #region Construction

        /// <summary>
        /// Copies each argument into its field unchanged, so null or empty strings are kept exactly
        /// as given.
        /// </summary>
        public ApiDispatcherConfiguration(bool enabled, string host, string path, string name, string version) {
            m_enabled = enabled;
            m_host = host;
            m_path = path;
            m_name = name;
            m_version = version;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Setters write straight to the field, so every holder of this object sees the change at
        /// once.
        /// </summary>
        public bool Enabled {
            get { return m_enabled; }
            set { m_enabled = value; }
        }

        public string Host {
            get { return m_host; }
            set { m_host = value; }
        }

        public string Path {
            get { return m_path; }
            set { m_path = value; }
        }

        public string Name {
            get { return m_name; }
            set { m_name = value; }
        }

        public string Version {
            get { return m_version; }
            set { m_version = value; }
        }

        #endregion

    }
}
