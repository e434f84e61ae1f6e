/*
 * Event data pairing a host name with the IP address it resolved to; the constructor stores both
 * as given, and they are read-only afterwards.
 */
using System.Net;

namespace BranoMex.SDK
{
  public class ResolvedHostNameEventArgs : System.EventArgs
  {
    private readonly string fHostName;
    private readonly IPAddress fHostAddress;

    public ResolvedHostNameEventArgs(string hostname, IPAddress address)
    {
      fHostName = hostname;
      fHostAddress = address;
    }

    public string HostName
    {
      get 
      {
        return fHostName; 
      }
    }

    public IPAddress HostAddress
    {
      get 
      {
        return fHostAddress;
      }
    }
  }
}
