<%@ WebHandler Language="C#" Class="SuperHttpHandler" %>
// The host's part for super HTTP clients: one SuperHttpWebProcessor with a Bin message
// dispatcher, handed every request of this handler asynchronously (/superhttp.ashx/...).
using System;
using System.Web;
using BranoMex.SDK;
using BranoMex.SDK.Server;

public class SuperHttpHandler : IHttpAsyncHandler
{
  private static readonly SuperHttpWebProcessor Processor = CreateProcessor();

  private static SuperHttpWebProcessor CreateProcessor()
  {
    var processor = new SuperHttpWebProcessor();
    processor.Dispatchers.Add(new MessageDispatcher("bin", new BinMessage()));
    return processor;
  }

  public bool IsReusable
  {
    get { return true; }
  }

  public IAsyncResult BeginProcessRequest(HttpContext context, AsyncCallback callback, object extraData)
  {
    return Processor.BeginProcessRequest(context, callback, extraData);
  }

  public void EndProcessRequest(IAsyncResult result)
  {
    Processor.EndProcessRequest(result);
  }

  public void ProcessRequest(HttpContext context)
  {
    Processor.ProcessRequest(context);
  }
}
