using System;


namespace BranoMex.SDK.Server {
#if !ROTOCO

    public class SessionManagerConfiguration : ISessionManagerConfiguration {

        private SessionManagerType m_type;
        private int m_timeout;
        private Guid m_olympiaApplicationId;
        private string m_olympiaHost;
        private int m_olympiaPort;

        #region Construction

        public SessionManagerConfiguration(SessionManagerType managerType, int timeout, Guid olympiaApplicationId, string olympiaHost, int olympiaPort) {
            m_type = managerType;
            m_timeout = timeout;
            m_olympiaApplicationId =  olympiaApplicationId;
            m_olympiaHost = olympiaHost;
            m_olympiaPort = olympiaPort;
            
        }

        #endregion

        #region Properties

        public SessionManagerType ManagerType {
            get { return m_type; }
            set { m_type = value; }
        }

        public int Timeout {
            get { return m_timeout; }
            set { m_timeout = value; }
        }

        public Guid OlympiaApplicationId {
            get { return m_olympiaApplicationId; }
            set { m_olympiaApplicationId = value; }
        }

        public string OlympiaHost {
            get { return m_olympiaHost; }
            set { m_olympiaHost = value; }
        }

        public int OlympiaPort {
            get { return m_olympiaPort; }
            set { m_olympiaPort = value; }
        }

        #endregion

    }

#endif

}
