/*
 * Turns a loaded ServerConfigurationSection into a read-only IServerConfiguration. Parse checks
 * the channel Type and each message Type, and throws ConfigurationErrorsException on the first one
 * that is missing. It then fills gaps and hands the results to the nested ServerConfiguration,
 * which only stores them. An empty message list falls back to one DefaultMessageConfiguration,
 * while a session manager without a Type becomes null rather than a default.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Collections.ObjectModel;

namespace BranoMex.SDK.Server.Configuration {
  internal sealed class ConfigurationParser {
    public IServerConfiguration Parse(ServerConfigurationSection configuration) {
      if(configuration == null) throw new ConfigurationErrorsException("Server Configuration Section not provided.");
      // Only Type is checked here; other channel values are left to the attribute validators
      // declared on the element, such as the port range.
      if(string.IsNullOrEmpty(configuration.ServerChannel.Type)) throw new ConfigurationErrorsException("Server Channel type not provided.");
      
      // Get ServerChannel
      var channelConfiguration = (IServerChannelConfiguration) configuration.ServerChannel;

      // Get Server Message list
      var messages = new List<IServerMessageConfiguration>();
      // Messages are copied in file order, and the first one with an empty Type aborts the whole
      // parse, so no partial configuration is returned.
      foreach(ServerMessageElement message in configuration.ServerMessages) {
        if(string.IsNullOrEmpty(message.Type)) throw new ConfigurationErrorsException("Server Message type not provided.");
        messages.Add(message);
      }

      // If empty, use default
      if(messages.Count == 0) messages.Add(new DefaultMessageConfiguration());

      // Get Session Manager
      ISessionManagerConfiguration sessionManager = null;
      // Element properties return an instance even when the XML omits the element, so an empty
      // Type, not null, is what marks an absent session manager.
      if(!string.IsNullOrEmpty(configuration.SessionManager.Type)) sessionManager = configuration.SessionManager;

      // Get JS Dispatcher
      IJavaScriptDispatcherConfiguration javaScriptDispatcher = configuration.JavaScriptDispatcher;

      return new ServerConfiguration(channelConfiguration, messages, sessionManager, javaScriptDispatcher);
    }

    private class ServerConfiguration : IServerConfiguration {
      private readonly IServerChannelConfiguration fServerChannel;
      private readonly ReadOnlyCollection<IServerMessageConfiguration> fServerMessages;
      private readonly ISessionManagerConfiguration fSessionManager;
      private readonly IJavaScriptDispatcherConfiguration fJavaScriptDispatcher;

      public ServerConfiguration(IServerChannelConfiguration channel, IList<IServerMessageConfiguration> messages, ISessionManagerConfiguration sessionManager, IJavaScriptDispatcherConfiguration javaScriptDispatcher) {
        this.fServerChannel = channel;
        // ReadOnlyCollection wraps the list rather than copying it; the parser keeps no other
        // reference, so callers get a list whose Add or Remove throws NotSupportedException.
        this.fServerMessages = new ReadOnlyCollection<IServerMessageConfiguration>(messages);
        this.fSessionManager = sessionManager;
        this.fJavaScriptDispatcher = javaScriptDispatcher;
      }

      public IServerChannelConfiguration ServerChannel {
        get { return this.fServerChannel; }
      }

      public IList<IServerMessageConfiguration> ServerMessages {
        get { return this.fServerMessages; }
      }

      public ISessionManagerConfiguration SessionManager {
        get { return this.fSessionManager; }
      }

      public IJavaScriptDispatcherConfiguration JavaScriptDispatcher {
        get { return this.fJavaScriptDispatcher; }
      }
    }
  }
}
