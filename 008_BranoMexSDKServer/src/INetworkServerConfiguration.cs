/*
 * Groups the configuration sections for a network server: channel, security, a list of message
 * formats, session manager, and the API and JavaScript dispatchers.
 */
using System.Collections.Generic;

namespace BranoMex.SDK.Server
{
  public interface INetworkServerConfiguration
  {
    IServerChannelConfiguration ServerChannel
    {
      get;
    }

    ISecurityConfiguration Security
    {
      get;
    }

    IList<IServerMessageConfiguration> ServerMessages
    {
      get;
    }

    ISessionManagerConfiguration SessionManager
    {
      get;
    }

    IApiDispatcherConfiguration ApiDispatcher
    {
      get;
    }

    IJavaScriptDispatcherConfiguration JavaScriptDispatcher
    {
      get;
    }
  }
}
