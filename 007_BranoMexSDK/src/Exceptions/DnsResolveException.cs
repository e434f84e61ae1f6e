/*
 * Exception whose message names the host that failed to resolve, for example "db1" gives "Could
 * not resolve HostName 'db1'", optionally wrapping the underlying error.
 */
using System;

namespace BranoMex.SDK.Exceptions
{
  [Serializable]
  public class DnsResolveException : Exception
	{
    public DnsResolveException(string hostname) : base(String.Format("Could not resolve HostName '{0}'", hostname))
    {
    }

    public DnsResolveException(string hostname, Exception innerException) : base(String.Format("Could not resolve HostName '{0}'", hostname), innerException)
    {
    }
	}
}
