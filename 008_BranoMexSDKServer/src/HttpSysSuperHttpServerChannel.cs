using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net;
using BranoMex.InternetPack.Http;
using BranoMex.SDK.Helpers;

namespace BranoMex.SDK.Server
{
  /// <summary>
  /// A long-poll HTTP server channel with server push (the peer of the super HTTP clients), on
  /// System.Net.HttpListener: every POST is a super HTTP request, answered whenever
  /// SuperHttpServerChannel sends its response; other requests are served as by
  /// HttpSysServerChannel.
  /// </summary>
  [ToolboxBitmap(typeof(ServerChannel), "Glyphs.HttpSysSuperHttpServerChannel.bmp")]
  [ServerChannel]
  [DefaultClientChannel(typeof(IpSuperHttpClientChannel))]
  public class HttpSysSuperHttpServerChannel : SuperHttpServerChannel
  {
    private readonly System.Collections.Generic.List<HttpSysBinding> fBindings = new System.Collections.Generic.List<HttpSysBinding>();
    private HttpSysListener fListener;

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public System.Collections.Generic.List<HttpSysBinding> Bindings
    {
      get { return fBindings; }
    }

    protected override void OpenHttpChannel()
    {
      fListener = new HttpSysListener(fBindings, RequestReceived);
    }

    protected override void CloseHttpChannel()
    {
      var listener = fListener;
      // The field is cleared first, so a second CloseHttpChannel closes nothing.
      fListener = null;
      if (listener != null)
        listener.Close();
    }

    protected override void SendResponse(IServerChannelInfo channelInfo, byte[] data, HttpHeaders headers, SuperHttpServerResponse userData)
    {
      // channelInfo must be the HttpSysServerChannelInfo made in RequestReceived, or this cast
      // throws.
      var response = ((HttpSysServerChannel.HttpSysServerChannelInfo)channelInfo).Request.Response;
      try
      {
        response.ContentType = "application/octet-stream";
        // The length is set before writing, since HttpListener sends its headers with the first
        // body byte.
        response.ContentLength64 = data.Length;
        response.OutputStream.Write(data, 0, data.Length);
      }
      catch (Exception)
      {
        // The client went away.
      }
      finally
      {
        // Close runs even after a failed write. A failing close on a dropped client is swallowed
        // so nothing escapes SendResponse.
        try
        {
          response.Close();
        }
        catch (Exception)
        {
        }
      }
    }

    private void RequestReceived(HttpListenerContext context)
    {
      var info = new HttpSysServerChannel.HttpSysServerChannelInfo(this, context);
      if (context.Request.HttpMethod == "POST")
      {
        // The POST is not answered here. The listener response stays open until SendResponse
        // writes to it and closes it, which is what makes server push possible.
        ProcessRequest(info, null, context.Request.Url.AbsolutePath, StreamHelpers.StreamToBuffer(StreamHelpers.StreamToSeekableStream(context.Request.InputStream)), null);
        return;
      }
      HttpSysListener.Answer(context, output => ProcessHttpRequest(info, info, info, context.Request.InputStream, output));
    }
  }
}
