/*
 * Complete server configuration built only from defaults: an HTTP channel on port 8099, TLS off,
 * one binary message format and an in-memory session manager. Unlike ConfigurationParser's result,
 * the message list is a plain List returned directly, so callers share it and can change it. Both
 * dispatcher properties return null.
 */
using System.Collections.Generic;

namespace BranoMex.SDK.Server
{
    internal sealed class DefaultNetworkServerConfiguration : INetworkServerConfiguration 
    {
        private readonly IServerChannelConfiguration fServerChannel;
        private readonly ISslOptionsConfiguration fSslOptions;
        private readonly IList<IServerMessageConfiguration> fMessages;
        private readonly ISessionManagerConfiguration fSessionManager;

        public DefaultNetworkServerConfiguration()
        {
            fServerChannel = new DefaultServerChannelConfiguration();

            fSslOptions = new DefaultSslOptionsConfiguration();

            fMessages = new List<IServerMessageConfiguration>();
            fMessages.Add(new DefaultMessageConfiguration());

            fSessionManager = new DefaultSessionManagerConfiguration();
        }

        public IServerChannelConfiguration ServerChannel
        {
            get { return fServerChannel; }
        }

        public ISslOptionsConfiguration SslOptions
        {
            get { return fSslOptions; }
        }

        public ISecurityConfiguration Security
        {
            // Rebuilt on each read from the fixed default SSL options, so TLS is always off here.
            get { return new SecurityConfiguration(fSslOptions.UseTLS, fSslOptions.CertificateFileName, fSslOptions.CertificateSubject, fSslOptions.CertificateThumbprint, null); }
        }

        public System.Collections.Generic.IList<IServerMessageConfiguration> ServerMessages
        {
            get { return fMessages; }
        }

        public ISessionManagerConfiguration SessionManager
        {
            get { return fSessionManager; }
        }

        public IApiDispatcherConfiguration ApiDispatcher
        {
            get { return null; }
        }

        public IJavaScriptDispatcherConfiguration JavaScriptDispatcher
        {
            get { return null; }
        }
    }
}
