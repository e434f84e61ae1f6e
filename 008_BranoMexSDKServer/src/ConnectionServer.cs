using System;
using System.Threading;
using BranoMex.InternetPack;

namespace BranoMex.SDK.Server
{
  /// <summary>
  /// The socket library's server handing each accepted connection to a channel's handler: on a
  /// background thread of its own when a thread name is given (connections that stay open), else
  /// on the thread that accepted it.
  /// </summary>
  internal class ConnectionServer : BranoMex.InternetPack.Server
  {
    private readonly Action<Connection> fHandler;
    private readonly string fThreadName;

    public ConnectionServer(Action<Connection> handler, string threadName = null)
    {
      fHandler = handler;
      fThreadName = threadName;
    }

    protected override void HandleConnection(Connection connection)
    {
      if (fThreadName == null)
        fHandler(connection);
      else
        new Thread(() => fHandler(connection)) { IsBackground = true, Name = fThreadName }.Start();
    }
  }
}
