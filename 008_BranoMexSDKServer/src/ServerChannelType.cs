/*
 * Transports a server channel can use, including a custom one.
 */
namespace BranoMex.SDK.Server
{
  public enum ServerChannelType
  {
    Http,
    SuperHttp,
    Tcp,
    SuperTcp,
    SysHttp,
    SysSuperHttp,
    NamedPipe,
    Custom,
  }
}
