namespace BranoMex.SDK.Server {
#if !ROTOCO

    public class SecurityConfiguration : ISecurityConfiguration {

        private bool m_enableTLS;
        private string m_certificateFileName;
        private string m_certificateSubject;
        private string m_certificateThumbprint;
        private string m_certificateStore;

        #region Construction

        public SecurityConfiguration(bool enable, string filename, string subject, string thumbprint, string store) {
            m_enableTLS = enable;
            m_certificateFileName = filename;
            m_certificateSubject = subject;
            m_certificateThumbprint = thumbprint;
            m_certificateStore = store;
        }

        #endregion

        #region Properties

        public bool EnableTLS {
            get { return m_enableTLS; }
            set { m_enableTLS = value; }
        }

        public string CertificateFileName {
            get { return m_certificateFileName; }
            set { m_certificateFileName = value; }
        }

        public string CertificateSubject {
            get { return m_certificateSubject; }
            set { m_certificateSubject = value; }
        }

        public string CertificateThumbprint {
            get { return m_certificateThumbprint; }
            set { m_certificateThumbprint = value; }
        }

        public string CertificateStore {
            get { return m_certificateStore; }
            set { m_certificateStore = value; }
        }

        #endregion

    }

#endif

}
