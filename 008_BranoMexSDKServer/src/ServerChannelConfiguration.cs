namespace BranoMex.SDK.Server {
#if !ROTOCO

    public class ServerChannelConfiguration : IServerChannelConfiguration {

        private ServerChannelType m_type;
        private int m_port;
        private bool m_enableZeroConf;
        private bool m_corsHeader;
        private string m_namedPipeServer;
        private string m_namedPipePath;

        #region Construction

        public ServerChannelConfiguration(ServerChannelType channelType, int port, bool enableZeroConf, bool corsHeader, string namedPipeServer, string namedPipePath) {
            m_type = channelType;
            m_port = port;
            m_enableZeroConf = enableZeroConf;
            m_corsHeader = corsHeader;
            m_namedPipeServer = namedPipeServer;
            m_namedPipePath = namedPipePath;
        }

        #endregion

        #region Properties

        public ServerChannelType ChannelType {
            get { return m_type; }
            set { m_type = value; }
        }

        public int Port {
            get { return m_port; }
            set { m_port = value; }
        }

        public bool EnableZeroConf {
            get { return m_enableZeroConf; }
            set { m_enableZeroConf = value; }
        }

        public bool SendCORSHeader {
            get { return m_corsHeader; }
            set { m_corsHeader = value; }
        }

        public string NamedPipeServer {
            get { return m_namedPipeServer; }
            set { m_namedPipeServer = value; }
        }

        public string NamedPipePath {
            get { return m_namedPipePath; }
            set { m_namedPipePath = value; }
        }

        #endregion

    }

#endif

}
