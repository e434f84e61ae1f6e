/*
 * Groups the server's configuration sections: the channel, session manager and JavaScript
 * dispatcher as single sections, and server messages as a list.
 */
using System.Collections.Generic;

namespace BranoMex.SDK.Server
{
  public interface IServerConfiguration
  {
    IServerChannelConfiguration ServerChannel { get; }

    IList<IServerMessageConfiguration> ServerMessages { get; }

    ISessionManagerConfiguration SessionManager { get; }

    IJavaScriptDispatcherConfiguration JavaScriptDispatcher { get; }
  }
}
