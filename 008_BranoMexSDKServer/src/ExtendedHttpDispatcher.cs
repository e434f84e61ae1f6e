using System;
using System.ComponentModel;
using System.IO;
using System.Net;

namespace BranoMex.SDK.Server
{
  /// <summary>
  /// Base of the dispatchers that take a path of an HTTP server channel beside the message
  /// dispatchers (HTTP API, JavaScript files, REST). Setting Server registers the dispatcher
  /// with that channel and activates it; setting it to null unregisters it.
  /// </summary>
  public abstract class ExtendedHttpDispatcher : Component, IHttpDispatcher
  {
    private IHttpServer fServer;

    protected ExtendedHttpDispatcher()
    {
    }

    [DefaultValue(null)]
    public virtual string Path { get; set; }

    [Browsable(false)]
    public IHttpServer Server
    {
      get { return fServer; }
      set
      {
        if (fServer == value)
          return;
        if (fServer != null)
        {
          fServer.Unregister(this);
          Deactivate();
        }
        fServer = value;
        if (fServer != null)
        {
          Activate();
          fServer.Register(this);
        }
      }
    }

    public virtual void Activate()
    {
    }

    public virtual void Deactivate()
    {
    }

    /// <summary>
    /// True for the dispatcher's path and every path below it ("/api" takes "/api" and
    /// "/api/x").
    /// </summary>
    public virtual bool CanHandlePath(string path)
    {
      if (String.IsNullOrEmpty(Path) || path == null)
        return false;
      var root = Path.TrimEnd('/');
      return path.Equals(root, StringComparison.OrdinalIgnoreCase) || path.StartsWith(root + "/", StringComparison.OrdinalIgnoreCase);
    }

    public virtual void NotifyDispose()
    {
      Server = null;
    }

    public virtual void Process(IServerChannelInfo context, IHttpRequest request, IHttpResponse response, Stream requestData, Stream responseData)
    {
      Process(request, response, requestData, responseData);
    }

    public virtual void Process(IHttpRequest request, IHttpResponse response, Stream requestData, Stream responseData)
    {
      response.HttpCode = HttpStatusCode.NotFound;
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
        NotifyDispose();
      base.Dispose(disposing);
    }
  }
}
