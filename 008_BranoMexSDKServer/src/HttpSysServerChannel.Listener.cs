using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;

namespace BranoMex.SDK.Server
{
  /// <summary>
  /// The listening part of HttpSysServerChannel, on System.Net.HttpListener (HTTP.SYS on
  /// Windows, Mono's own listener elsewhere): each request is taken on a pool thread, wrapped in
  /// an HttpSysServerChannelInfo and answered by HttpServerChannel.ProcessHttpRequest.
  /// </summary>
  public partial class HttpSysServerChannel
  {
    private readonly List<HttpSysBinding> fBindings = new List<HttpSysBinding>();
    private HttpListener fListener;

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public List<HttpSysBinding> Bindings
    {
      get { return fBindings; }
    }

    /// <summary>
    /// Raised for every request before it is dispatched; a handler that sets Handled answers it
    /// itself.
    /// </summary>
    public event HttpSysRequestEventHandler OnHttpRequest;

    protected override void DoOpen()
    {
      var listener = new HttpListener();
      foreach (var binding in fBindings)
        listener.Prefixes.Add(binding.Prefix);
      listener.Start();
      fListener = listener;
      listener.BeginGetContext(RequestReceived, listener);
    }

    protected override void DoClose()
    {
      var listener = fListener;
      fListener = null;
      if (listener != null)
        listener.Close();
    }

    private void RequestReceived(IAsyncResult result)
    {
      var listener = (HttpListener)result.AsyncState;
      HttpListenerContext context;
      try
      {
        context = listener.EndGetContext(result);
      }
      catch (Exception)
      {
        // The listener was closed.
        return;
      }

      // The next request is awaited at once, so requests are answered side by side.
      try
      {
        listener.BeginGetContext(RequestReceived, listener);
      }
      catch (Exception)
      {
      }

      ProcessContext(context);
    }

    private void ProcessContext(HttpListenerContext context)
    {
      try
      {
        var handler = OnHttpRequest;
        if (handler != null)
        {
          var args = new HttpSysRequestEventArgs(context);
          handler(this, args);
          if (args.Handled)
            return;
        }

        var info = new HttpSysServerChannelInfo(this, context);
        using (var output = new MemoryStream())
        {
          ProcessHttpRequest(info, info, info, context.Request.InputStream, output);
          context.Response.ContentLength64 = output.Length;
          output.Position = 0;
          output.WriteTo(context.Response.OutputStream);
        }
      }
      catch (Exception)
      {
        // The client went away while the answer was written.
      }
      finally
      {
        try
        {
          context.Response.Close();
        }
        catch (Exception)
        {
        }
      }
    }
  }
}
