/*
 * Holds one message format entry as mutable fields with read-write properties: its type, size
 * limit, JSON wrapping flag and SoapMode. A network server configuration keeps a list of these
 * entries.
 */
namespace BranoMex.SDK.Server {
    public class ServerMessageConfiguration : IServerMessageConfiguration {

        private ServerMessageType m_messageType;
        private int m_maxMessageSize;
        private bool m_wrapJsonResult;
        private SoapMode m_soapMode;

        #region Construction

        public ServerMessageConfiguration(ServerMessageType messageType, int maxMessageSize, bool jsonWrapResult, SoapMode soapMode) {
            m_messageType = messageType;
            // No range check is made, so zero or negative sizes are stored as given. The network
            // server default passes 1048576 * 5, which is 5,242,880.
            m_maxMessageSize = maxMessageSize;
            m_wrapJsonResult = jsonWrapResult;
            m_soapMode = soapMode;
        }

        #endregion

        #region Properties

        public ServerMessageType MessageType {
            get { return m_messageType; }
            set { m_messageType = value; }
        }

        public int MaxMessageSize {
            get { return m_maxMessageSize; }
            set { m_maxMessageSize = value; }
        }

        public bool JsonWrapResult {
            get { return m_wrapJsonResult; }
            set { m_wrapJsonResult = value; }
        }

        public SoapMode SoapMode {
            get { return m_soapMode; }
            set { m_soapMode = value; }
        }

        #endregion

    }
}
