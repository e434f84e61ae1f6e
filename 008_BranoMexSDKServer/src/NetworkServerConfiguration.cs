using System;
using System.Collections.Generic;


namespace BranoMex.SDK.Server {
#if !ROTOCO

    public sealed class NetworkServerConfiguration : INetworkServerConfiguration {

        private IServerChannelConfiguration m_serverChannel;
        private ISecurityConfiguration m_security;
        private IList<IServerMessageConfiguration> m_serverMessages;
        private ISessionManagerConfiguration m_sessionManager;
        private IApiDispatcherConfiguration m_apiDispatcher;
        private IJavaScriptDispatcherConfiguration m_javaScriptDispatcher;

        #region Construction

        public NetworkServerConfiguration() {
            m_serverChannel = new ServerChannelConfiguration(ServerChannelType.Http, 8099, false, true, "", "");
            m_security = new SecurityConfiguration(false, "", "", "", "");
            m_serverMessages = new List<IServerMessageConfiguration> {
                new ServerMessageConfiguration(ServerMessageType.Bin, 1048576 * 5, false, SoapMode.Auto)
            };
            m_sessionManager = new SessionManagerConfiguration(SessionManagerType.Memory, 600, Guid.NewGuid(), "localhost", 8011);
            m_apiDispatcher = new ApiDispatcherConfiguration(false, "", "/api", "", "");
            m_javaScriptDispatcher = new JavaScriptDispatcherConfiguration(false, "", "", "", false, false);
        }

        #endregion

        #region Properties

        public IServerChannelConfiguration ServerChannel {
            get { return m_serverChannel; }
            set { m_serverChannel = value; }
        }

        public ISecurityConfiguration Security {
            get { return m_security; }
            set { m_security = value; }
        }

        public IList<IServerMessageConfiguration> ServerMessages {
            get { return m_serverMessages; }
            set { m_serverMessages = value; }
        }

        public ISessionManagerConfiguration SessionManager {
            get { return m_sessionManager; }
            set { m_sessionManager = value; }
        }

        public IApiDispatcherConfiguration ApiDispatcher {
            get { return m_apiDispatcher; }
            set { m_apiDispatcher = value; }
        }

        public IJavaScriptDispatcherConfiguration JavaScriptDispatcher {
            get { return m_javaScriptDispatcher; }
            set { m_javaScriptDispatcher = value; }
        }

        #endregion 

    }

#endif

}
