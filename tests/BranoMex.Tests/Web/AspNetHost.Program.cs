#if ASPNET_HOST
// Not part of the test assembly: WebProcessorTests compiles this file into a small web server that
// stands in for Debian's xsp4, whose xsp4.exe (4.2) no longer loads under Debian's Mono 6.8 (it
// needs the Mono.Security.Protocol.Tls types that Mono removed). Like xsp4 it serves one ASP.NET
// application folder through Mono's own ASP.NET runtime (System.Web.Hosting, HttpRuntime); an
// HttpListener on the given address and port takes the requests.
// Usage: AspNetHost.exe ADDRESS PORT FOLDER (the exe must also lie in FOLDER/bin).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace BranoMex.Tests.Web
{
  public static class Program
  {
    public static int Main(string[] args)
    {
      var folder = Path.GetFullPath(args[2]);
      var host = (ApplicationDomainHost)ApplicationHost.CreateApplicationHost(typeof(ApplicationDomainHost), "/", folder);
      var listener = new HttpListener();
      listener.Prefixes.Add("http://" + args[0] + ":" + args[1] + "/");
      listener.Start();
      Console.WriteLine("Listening on " + args[0] + ":" + args[1]);
      while (true)
      {
        var context = listener.GetContext();
        ThreadPool.QueueUserWorkItem(state => Serve(host, (HttpListenerContext)state), context);
      }
    }

    private static void Serve(ApplicationDomainHost host, HttpListenerContext context)
    {
      try
      {
        var request = context.Request;
        var body = new MemoryStream();
        request.InputStream.CopyTo(body);
        var headers = new List<string>();
        foreach (string name in request.Headers)
          headers.Add(name + ": " + request.Headers[name]);
        var answer = host.Process(request.HttpMethod, request.Url.AbsolutePath, request.Url.Query.TrimStart('?'), headers.ToArray(), body.ToArray());
        context.Response.StatusCode = answer.Status;
        foreach (var header in answer.Headers)
        {
          var colon = header.IndexOf(':');
          var name = header.Substring(0, colon);
          var value = header.Substring(colon + 1).Trim();
          if (name.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
            context.Response.ContentType = value;
          else if (!name.Equals("Content-Length", StringComparison.OrdinalIgnoreCase) && !name.Equals("Transfer-Encoding", StringComparison.OrdinalIgnoreCase) && !name.Equals("Connection", StringComparison.OrdinalIgnoreCase))
            context.Response.Headers[name] = value;
        }
        context.Response.ContentLength64 = answer.Body.Length;
        context.Response.OutputStream.Write(answer.Body, 0, answer.Body.Length);
      }
      catch (Exception ex)
      {
        Console.Error.WriteLine(ex);
        context.Response.StatusCode = 500;
      }
      context.Response.Close();
    }
  }

  [Serializable]
  public class HostAnswer
  {
    public int Status = 200;
    public string[] Headers;
    public byte[] Body;
  }

  /// <summary>Lives in the application's domain and hands each request to HttpRuntime.</summary>
  public class ApplicationDomainHost : MarshalByRefObject
  {
    public override object InitializeLifetimeService()
    {
      return null;
    }

    public HostAnswer Process(string verb, string path, string query, string[] headers, byte[] body)
    {
      var request = new ListenerWorkerRequest(verb, path, query, headers, body);
      HttpRuntime.ProcessRequest(request);
      request.Done.WaitOne();
      return new HostAnswer { Status = request.Status, Headers = request.ResponseHeaders.ToArray(), Body = request.Output.ToArray() };
    }
  }

  internal class ListenerWorkerRequest : SimpleWorkerRequest
  {
    private readonly string fVerb;
    private readonly string fFilePath;
    private readonly string fPathInfo;
    private readonly Dictionary<string, string> fHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    private readonly byte[] fBody;
    public readonly ManualResetEvent Done = new ManualResetEvent(false);
    public readonly MemoryStream Output = new MemoryStream();
    public readonly List<string> ResponseHeaders = new List<string>();
    public int Status = 200;

    public ListenerWorkerRequest(string verb, string path, string query, string[] headers, byte[] body)
      : base(path.TrimStart('/'), query, TextWriter.Null)
    {
      fVerb = verb;
      fBody = body;
      // "/server.ashx/bin": the file is the first segment with a dot, the rest is the path info.
      var dot = path.IndexOf('.');
      var slash = dot < 0 ? -1 : path.IndexOf('/', dot);
      fFilePath = slash < 0 ? path : path.Substring(0, slash);
      fPathInfo = slash < 0 ? "" : path.Substring(slash);
      foreach (var header in headers)
      {
        var colon = header.IndexOf(':');
        fHeaders[header.Substring(0, colon)] = header.Substring(colon + 1).Trim();
      }
    }

    public override string GetHttpVerbName() { return fVerb; }
    public override string GetUriPath() { return fFilePath + fPathInfo; }
    public override string GetFilePath() { return fFilePath; }
    public override string GetPathInfo() { return fPathInfo; }
    public override string GetFilePathTranslated() { return Path.Combine(GetAppPathTranslated(), fFilePath.TrimStart('/')); }
    public override string GetRawUrl() { var query = GetQueryString(); return GetUriPath() + (String.IsNullOrEmpty(query) ? "" : "?" + query); }
    public override byte[] GetPreloadedEntityBody() { return fBody; }
    public override bool IsEntireEntityBodyIsPreloaded() { return true; }
    public override string GetKnownRequestHeader(int index) { string value; return fHeaders.TryGetValue(GetKnownRequestHeaderName(index), out value) ? value : null; }
    public override string GetUnknownRequestHeader(string name) { string value; return fHeaders.TryGetValue(name, out value) ? value : null; }

    public override string[][] GetUnknownRequestHeaders()
    {
      var result = new List<string[]>();
      foreach (var header in fHeaders)
        if (GetKnownRequestHeaderIndex(header.Key) < 0)
          result.Add(new[] { header.Key, header.Value });
      return result.ToArray();
    }

    public override void SendStatus(int statusCode, string statusDescription) { Status = statusCode; }
    public override void SendKnownResponseHeader(int index, string value) { ResponseHeaders.Add(GetKnownResponseHeaderName(index) + ": " + value); }
    public override void SendUnknownResponseHeader(string name, string value) { ResponseHeaders.Add(name + ": " + value); }
    public override void SendResponseFromMemory(byte[] data, int length) { Output.Write(data, 0, length); }
    public override void EndOfRequest() { Done.Set(); }
  }
}
#endif
