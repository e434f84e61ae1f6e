using BranoMex.DataAbstract.Server;
using BranoMex.SDK.Server;

namespace BranoMex.Server
{
  public static partial class Program
  {
    /// <summary>
    /// Loads the drivers (DataAbstract.daConfig) and connections (BranoMex.Server.daConnections),
    /// and serves the sample service's tables over REST (/rest/&lt;table&gt;, Basic authentication
    /// through SampleLoginService) once the server channel runs.
    /// </summary>
    static partial void SetupDataAbstract(ApplicationServer server)
    {
      BranoMex.DataAbstract.Server.Engine.Load();
      var rest = new RestSchemaDispatcher { ServiceName = "SampleService", HttpAuthLoginServiceName = "SampleLoginService" };
      server.NetworkServer.Started += (sender, e) => rest.Server = server.NetworkServer.ServerChannel as IHttpServer;
    }
  }
}
