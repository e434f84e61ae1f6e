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
    private HttpSysListener fListener;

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
      fListener = new HttpSysListener(fBindings, ProcessContext);
    }

    protected override void DoClose()
    {
      var listener = fListener;
      fListener = null;
      if (listener != null)
        listener.Close();
    }

    private void ProcessContext(HttpListenerContext context)
    {
      var handler = OnHttpRequest;
      if (handler != null)
      {
        var args = new HttpSysRequestEventArgs(context);
        bool failed = false;
        try
        {
          handler(this, args);
        }
        catch (Exception)
        {
          failed = true;
        }
        if (failed || args.Handled)
        {
          HttpSysListener.Answer(context, null);
          return;
        }
      }

      var info = new HttpSysServerChannelInfo(this, context);
      HttpSysListener.Answer(context, output => ProcessHttpRequest(info, info, info, context.Request.InputStream, output));
    }
  }

  /// <summary>
  /// A System.Net.HttpListener on the bindings' prefixes that hands every request to its handler
  /// on a pool thread; the next request is awaited at once, so requests are answered side by side.
  /// </summary>
  internal sealed class HttpSysListener
  {
    private readonly HttpListener fListener = new HttpListener();
    private readonly Action<HttpListenerContext> fHandler;

    public HttpSysListener(IEnumerable<HttpSysBinding> bindings, Action<HttpListenerContext> handler)
    {
      fHandler = handler;
      foreach (var binding in bindings)
        fListener.Prefixes.Add(binding.Prefix);
      fListener.Start();
      fListener.BeginGetContext(RequestReceived, null);
    }

    public void Close()
    {
      fListener.Close();
    }

    private void RequestReceived(IAsyncResult result)
    {
      HttpListenerContext context;
      try
      {
        context = fListener.EndGetContext(result);
      }
      catch (Exception)
      {
        // The listener was closed.
        return;
      }
      try
      {
        fListener.BeginGetContext(RequestReceived, null);
      }
      catch (Exception)
      {
      }
      fHandler(context);
    }

    /// <summary>
    /// Writes what process puts in the stream (nothing when it is null) as the answer, and closes
    /// the response whatever happens.
    /// </summary>
    public static void Answer(HttpListenerContext context, Action<MemoryStream> process)
    {
      try
      {
        if (process != null)
          using (var output = new MemoryStream())
          {
            process(output);
            context.Response.ContentLength64 = output.Length;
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
