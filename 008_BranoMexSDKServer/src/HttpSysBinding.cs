using System;

namespace BranoMex.SDK.Server
{
  /// <summary>
  /// One address an HttpSysServerChannel listens on: host ("*" for every host name), port and
  /// whether it is https.
  /// </summary>
  public class HttpSysBinding
  {
    public HttpSysBinding()
      : this("*", 8099, false)
    {
    }

    public HttpSysBinding(string host, int port, bool ssl)
    {
      Host = host;
      Port = port;
      Ssl = ssl;
    }

    public string Host { get; set; }
    public int Port { get; set; }
    public bool Ssl { get; set; }

    /// <summary>
    /// The HttpListener prefix, for example "http://*:8099/".
    /// </summary>
    public string Prefix
    {
      get { return String.Format("{0}://{1}:{2}/", Ssl ? "https" : "http", String.IsNullOrEmpty(Host) ? "*" : Host, Port); }
    }
  }
}
