using System;
using System.IO;
using System.Linq;
using System.Net;
using BranoMex.SDK;
using BranoMex.Tests.HttpApi;
using BranoMex.Tests.Server;
using Xunit;

namespace BranoMex.Tests.Web
{
  /// <summary>
  /// The ASP.NET handlers (WebProcessor, SuperHttpWebProcessor) in an ASP.NET application:
  /// server.ashx and superhttp.ashx hand them the requests, bin/ holds the SDK and the services. The application runs under
  /// Debian's fastcgi-mono-server4 (of the xsp family; xsp4 itself no longer starts on Debian's Mono 6.8) behind nginx.
  /// </summary>
  public class WebProcessorTests
  {
    [Fact]
    public void AnswersBinCallInfoPageAndRodlUnderAspNet()
    {
      var program = Path.GetDirectoryName(ServerTestHelpers.CopyProgram(null));
      var site = Path.Combine(Path.GetTempPath(), "bmweb-" + Guid.NewGuid().ToString("N"));
      var bin = Path.Combine(site, "bin");
      Directory.CreateDirectory(bin);
      foreach (var name in new[] { "BranoMex.SDK.dll", "BranoMex.SDK.Server.dll", "BranoMex.InternetPack.dll" })
        File.Copy(Path.Combine(program, name), Path.Combine(bin, name));
      ServiceHost.Compile(Path.Combine(bin, "ServiceHost.dll"), bin);
      foreach (var handler in new[] { "server.ashx", "superhttp.ashx" })
        File.Copy(Path.Combine(ServiceHost.SourceDirectory("Web"), handler), Path.Combine(site, handler));

      // nginx hands the requests to fastcgi-mono-server4 (both Debian packages), which runs the
      // application on Mono's ASP.NET runtime.
      var port = ServerTestHelpers.FreePort();
      var fastCgiPort = ServerTestHelpers.FreePort();
      var nginxConfig = Path.Combine(site, "nginx.conf");
      File.WriteAllText(nginxConfig, "master_process off; daemon off; pid " + site + "/nginx.pid; error_log " + site + "/nginx.log;\n" +
        "events { worker_connections 64; }\nhttp { access_log off; client_body_temp_path " + site + "; fastcgi_temp_path " + site + ";\n" +
        " server { listen 127.0.0.1:" + port + "; root " + site + ";\n  location / { include /etc/nginx/fastcgi_params; fastcgi_pass 127.0.0.1:" + fastCgiPort + ";\n" +
        "   fastcgi_split_path_info ^(.+?\\.ashx)(/.*)$; fastcgi_param SCRIPT_FILENAME $document_root$fastcgi_script_name; fastcgi_param PATH_INFO $fastcgi_path_info; } } }\n");
      var fastCgi = ServerTestHelpers.Start("fastcgi-mono-server4", "/applications=/:" + site + "/ /socket=tcp:127.0.0.1:" + fastCgiPort);
      var nginx = ServerTestHelpers.Start("nginx", "-c \"" + nginxConfig + "\"");
      try
      {
        var url = "http://127.0.0.1:" + port + "/server.ashx/";
        HttpStatusCode status;
        string page;
        var until = DateTime.UtcNow.AddSeconds(30);
        do
          page = ServerTestHelpers.Get(url, out status, 10);
        while (status == HttpStatusCode.BadGateway && DateTime.UtcNow < until && !fastCgi.HasExited);
        Assert.True(status == HttpStatusCode.OK, page);
        Assert.Contains("ApiCalcService", page);

        var rodl = ServerTestHelpers.Get(url + "rodl", out status);
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Contains("ApiLibrary", rodl);

        // A file the JavaScript dispatcher does not hold: it answers 404 through the channel
        // info's HttpCode.
        ServerTestHelpers.Get(url + "js/missing.js", out status);
        Assert.Equal(HttpStatusCode.NotFound, status);

        var channel = new IpHttpClientChannel { TargetUrl = url + "bin" };
        var message = new BinMessage();
        message.InitializeRequestMessage(channel, "ApiLibrary", "ApiCalcService", "Sum");
        message.WriteInt32("a", 40);
        message.WriteInt32("b", 2);
        message.FinalizeMessage();
        channel.Dispatch(message);
        Assert.Equal(42, message.ReadInt32("Result"));

        // The same call from a super HTTP client through SuperHttpWebProcessor.
        using (var superChannel = new IpSuperHttpClientChannel { TargetUrl = "http://127.0.0.1:" + port + "/superhttp.ashx/bin" })
        {
          message = new BinMessage();
          message.InitializeRequestMessage(superChannel, "ApiLibrary", "ApiCalcService", "Sum");
          message.WriteInt32("a", 30);
          message.WriteInt32("b", 3);
          message.FinalizeMessage();
          superChannel.Dispatch(message);
          Assert.Equal(33, message.ReadInt32("Result"));
        }
      }
      finally
      {
        ServerTestHelpers.Kill(nginx);
        ServerTestHelpers.Kill(fastCgi);
        try
        {
          Directory.Delete(site, true);
          Directory.Delete(program, true);
        }
        catch (IOException)
        {
        }
      }
    }
  }
}
