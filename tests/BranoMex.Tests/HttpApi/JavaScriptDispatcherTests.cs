using System.IO;
using System.Net;
using BranoMex.Tests.Server;
using Xunit;

namespace BranoMex.Tests.HttpApi
{
  /// <summary>
  /// The program with its JavaScriptDispatcher serving the files of a folder (app.config).
  /// </summary>
  public class JavaScriptDispatcherTests
  {
    [Fact]
    public void ServesDefaultFileAndFilesOfItsFolderElse404()
    {
      var port = ServerTestHelpers.FreePort();
      var config = ServiceHost.Config("Http", port,
        "    <JavaScriptDispatcher enabled=\"true\" path=\"/js/\" serveFilesFromFolder=\"true\" folder=\"html\" />");
      // The callback writes the files into the program's folder before the host starts.
      using (new ServiceHost(config, folder =>
      {
        Directory.CreateDirectory(Path.Combine(folder, "html", "lib"));
        File.WriteAllText(Path.Combine(folder, "html", "index.html"), "<html>start page</html>");
        File.WriteAllText(Path.Combine(folder, "html", "lib", "app.js"), "var answer = 42;");
      }))
      {
        var js = "http://127.0.0.1:" + port + "/js/";
        HttpStatusCode status;
        // A request for the folder itself returns index.html, and subfolders map to URL segments.
        Assert.Equal("<html>start page</html>", ServerTestHelpers.Get(js, out status));
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Equal("var answer = 42;", ServerTestHelpers.Get(js + "lib/app.js", out status));
        Assert.Equal(HttpStatusCode.OK, status);

        // A file missing from the folder gives 404.
        ServerTestHelpers.Get(js + "nothing.js", out status);
        Assert.Equal(HttpStatusCode.NotFound, status);
      }
    }
  }
}
