using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Reflection;
using BranoMex.SDK.Helpers;

namespace BranoMex.SDK.Server
{
  /// <summary>
  /// Serves files under its path ("/js/" by default): the client scripts embedded in its
  /// resource assemblies (ServeROJavaScript) and the files of a folder (ServeFilesFromFolder,
  /// relative to the program's directory). The path itself gives DefaultFile; a file it does not
  /// hold gets 404.
  /// </summary>
  public class JavaScriptHttpDispatcher : ExtendedHttpDispatcher
  {
    public JavaScriptHttpDispatcher()
    {
      Path = "/js/";
      DefaultFile = "index.html";
      Folder = "html";
      ServeROJavaScript = true;
    }

    [DefaultValue("index.html")]
    public string DefaultFile { get; set; }

    [DefaultValue("html")]
    public string Folder { get; set; }

    [DefaultValue(false)]
    public bool ServeFilesFromFolder { get; set; }

    [DefaultValue(true)]
    public bool ServeROJavaScript { get; set; }

    protected virtual Assembly[] ResourceAssemblies
    {
      get { return new[] { typeof(JavaScriptHttpDispatcher).Assembly }; }
    }

    /// <summary>
    /// Overridable; a subclass can decide which names count as embedded.
    /// </summary>
    protected virtual bool IsFileContainedInResource(string filename)
    {
      return ServeROJavaScript && FindResource(filename) != null;
    }

    public override void Process(IServerChannelInfo context, IHttpRequest request, IHttpResponse response, Stream requestData, Stream responseData)
    {
      var root = Path.TrimEnd('/');
      var path = request.TargetUrl ?? "";
      var query = path.IndexOf('?');
      if (query > -1)
        path = path.Substring(0, query);
      // With Path "/js/" and URL "/js/lib/a.js?v=2": root is "/js", path is "/js/lib/a.js", and
      // filename is "lib/a.js". "/js" or "/js/" gives "", which becomes DefaultFile.
      var filename = path.Length > root.Length ? path.Substring(root.Length).TrimStart('/') : "";
      if (filename == "")
        filename = DefaultFile;

      Stream content = null;
      // An embedded resource takes precedence over a folder file of the same name.
      if (IsFileContainedInResource(filename))
        content = FindResource(filename);
      if (content == null && ServeFilesFromFolder)
        content = OpenFolderFile(filename);

      if (content == null)
      {
        response.HttpCode = HttpStatusCode.NotFound;
        response.ContentType = HttpContentTypes.PLAIN_TEXT;
        StreamHelpers.Utf8StringToStream("404 File not found: " + filename, responseData);
        return;
      }

      using (content)
      {
        response.HttpCode = HttpStatusCode.OK;
        response.ContentType = GetContentType(filename);
        StreamHelpers.CopyStreamToStream(content, responseData);
      }
    }

    private Stream FindResource(string filename)
    {
      foreach (var assembly in ResourceAssemblies)
      {
        foreach (var name in assembly.GetManifestResourceNames())
        {
          // Resource names match by the suffix "." + filename, ignoring case. The first assembly
          // and name that match win.
          if (name.EndsWith("." + filename, StringComparison.OrdinalIgnoreCase))
            return assembly.GetManifestResourceStream(name);
        }
      }
      return null;
    }

    private Stream OpenFolderFile(string filename)
    {
      // The folder is taken relative to the program's base directory; a null Folder means that
      // directory itself.
      var folder = System.IO.Path.GetFullPath(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Folder ?? ""));
      var file = System.IO.Path.GetFullPath(System.IO.Path.Combine(folder, filename));
      // Nothing outside the folder is served ("../" in the path).
      if (!file.StartsWith(folder.TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar, StringComparison.Ordinal) || !File.Exists(file))
        return null;
      return File.OpenRead(file);
    }

    private static string GetContentType(string filename)
    {
      // The extension is lowercased, so ".JS" maps like ".js". Unknown or missing extensions get
      // application/octet-stream.
      switch (System.IO.Path.GetExtension(filename).ToLowerInvariant())
      {
        case ".html":
        case ".htm": return HttpContentTypes.HTML;
        case ".js": return "application/javascript; charset=utf-8";
        case ".css": return "text/css; charset=utf-8";
        case ".json": return "application/json; charset=utf-8";
        case ".png": return "image/png";
        case ".jpg":
        case ".jpeg": return "image/jpeg";
        case ".gif": return "image/gif";
        case ".svg": return "image/svg+xml";
        case ".ico": return HttpContentTypes.ICON;
        case ".xml": return HttpContentTypes.XML;
        default: return "application/octet-stream";
      }
    }
  }
}
