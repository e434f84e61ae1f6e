/*
 * Signals that a client ID connected on a server channel.
 */
using System;

namespace BranoMex.SDK.Server {
  public delegate void OnConnectedHandler(object sender, IServerChannelInfo info, Guid clientId);
}
