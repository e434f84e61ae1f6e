using BranoMex.DataAbstract.Server;
using BranoMex.SDK.Server;

namespace BranoMex.Server
{
  public static partial class Program
  {
    /// <summary>
    /// Loads the drivers (DataAbstract.daConfig) and connections (BranoMex.Server.daConnections)
    /// and registers the connection manager and local service activator with the server's
    /// container; serves the sample service's tables over REST (/rest/&lt;table&gt;, Basic authentication
    /// through SampleLoginService) once the server channel runs.
    /// </summary>
    static partial void SetupDataAbstract(ApplicationServer server)
    {
      ((IDependencyContainer)BranoMex.SDK.Server.Engine.ObjectActivator).RegisterDataAbstract();
      var rest = new RestSchemaDispatcher { ServiceName = "SampleService", HttpAuthLoginServiceName = "SampleLoginService" };
      server.NetworkServer.Started += (sender, e) => rest.Server = server.NetworkServer.ServerChannel as IHttpServer;
    }
  }
}
