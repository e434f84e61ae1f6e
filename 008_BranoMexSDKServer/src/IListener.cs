/*
 * Starts listening on a socket that callers can read or replace.
 */
using System.Net.Sockets;

namespace BranoMex.SDK.Server
{
  public interface IListener
  {
    void Listen();
    Socket ListeningSocket { get; set; }
  }
}
