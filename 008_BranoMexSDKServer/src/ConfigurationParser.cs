/*
 * Converts the loaded ServerConfiguration section into an INetworkServerConfiguration, filling
 * gaps with default objects. Parse passes the channel and both dispatcher elements through as they
 * are. It uses DefaultSslOptionsConfiguration when SslOptions is null, a single default Bin
 * message when no messages are listed, and DefaultSessionManagerConfiguration when the session
 * manager has no type. The result is a private NetworkServerConfiguration whose properties are set
 * once in its constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;

namespace BranoMex.SDK.Server
{
    internal sealed class ConfigurationParser
    {
        public INetworkServerConfiguration Parse(ServerConfigurationSection configuration)
        {
            // A null section, such as ServerConfigurationSection.Instance returns when the section
            // is not declared, is reported as a configuration error rather than failing later on a
            // null reference.
            if (configuration == null) {
                throw new ConfigurationErrorsException("Server Configuration Section not provided.");
            }

            IServerChannelConfiguration channel = configuration.ServerChannel;
            
            ISslOptionsConfiguration sslOptions = (ISslOptionsConfiguration)configuration.SslOptions ?? new DefaultSslOptionsConfiguration();
            
            var messageCollection = new List<IServerMessageConfiguration>();
            // Copies entries in file order; each ServerMessageElement already implements
            // IServerMessageConfiguration, so no conversion is needed.
            foreach (ServerMessageElement messageConfig in configuration.ServerMessages) {
                messageCollection.Add(messageConfig);
            }
            if (messageCollection.Count == 0) {
                messageCollection.Add(new DefaultMessageConfiguration()); //Fill the list with default bin message
            }

            ISessionManagerConfiguration sessionManager;
            // A null or empty type attribute makes the whole element be ignored, and the defaults
            // (Memory, timeout 600) are used instead of any other values it holds.
            if (String.IsNullOrEmpty(configuration.SessionManager.Type)) {
                sessionManager = new DefaultSessionManagerConfiguration();
            } else {
                sessionManager = configuration.SessionManager;
            }

            var apiDispatcher = configuration.HttpApiDispatcher;
            var jsDispatcher = configuration.JavaScriptDispatcher;

            return new NetworkServerConfiguration(channel, sslOptions, messageCollection, sessionManager, apiDispatcher, jsDispatcher);
        }

        private class NetworkServerConfiguration : INetworkServerConfiguration
        {
            public NetworkServerConfiguration(IServerChannelConfiguration channel,
                ISslOptionsConfiguration sslOptions,
                IList<IServerMessageConfiguration> messages,
                ISessionManagerConfiguration sessionManager,
                IApiDispatcherConfiguration apiDispatcher,
                IJavaScriptDispatcherConfiguration javaScriptDispatcher)
            {
                ServerChannel = channel;
                SslOptions = sslOptions;
                // Read-only wrapper over the local list, so consumers cannot add or remove message
                // formats after parsing.
                ServerMessages = new ReadOnlyCollection<IServerMessageConfiguration>(messages);
                SessionManager = sessionManager;
                ApiDispatcher = apiDispatcher;
                JavaScriptDispatcher = javaScriptDispatcher;
            }

            public IServerChannelConfiguration ServerChannel { get; private set; }

            public ISslOptionsConfiguration SslOptions { get; private set; }

            public ISecurityConfiguration Security
            {
                // A new SecurityConfiguration is built on every read from the current SslOptions
                // values; nothing is cached.
                get { return new SecurityConfiguration(SslOptions.UseTLS, SslOptions.CertificateFileName, SslOptions.CertificateSubject, SslOptions.CertificateThumbprint, null); }
            }

            public IList<IServerMessageConfiguration> ServerMessages { get; private set; }

            public ISessionManagerConfiguration SessionManager { get; private set; }

            public IApiDispatcherConfiguration ApiDispatcher { get; private set; }

            public IJavaScriptDispatcherConfiguration JavaScriptDispatcher { get; private set; }
        }
    }
}
