<%@ WebHandler Language="C#" Class="ServerHandler" %>
// The host's part of an ASP.NET application that serves the application server: one WebProcessor
// with a Bin message dispatcher and a JavaScript file dispatcher (/js/), handed every request
// of this handler (/server.ashx/...).
using System.Web;
using BranoMex.SDK;
using BranoMex.SDK.Server;
using BranoMex.SDK.Server.Web;

public class ServerHandler : IHttpHandler
{
  private static readonly WebProcessor Processor = CreateProcessor();

  private static WebProcessor CreateProcessor()
  {
    var processor = new WebProcessor();
    processor.Dispatchers.Add(new MessageDispatcher("bin", new BinMessage()));
    processor.ExtendedDispatchers.Add(new JavaScriptHttpDispatcher());
    return processor;
  }

  public bool IsReusable
  {
    get { return true; }
  }

  public void ProcessRequest(HttpContext context)
  {
    Processor.ProcessRequest(context);
  }
}
