using System;
using System.CodeDom.Compiler;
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
  /// server.ashx and superhttp.ashx hand them the requests, bin/ holds the SDK and the services. The application runs on Mono's ASP.NET
  /// runtime through AspNetHost.Program.cs, which stands in for xsp4 (see there).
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

      var host = Path.Combine(bin, "AspNetHost.exe");
      var parameters = new CompilerParameters(new[] { "System.dll", "System.Web.dll" }, host) { GenerateExecutable = true, CompilerOptions = "/define:ASPNET_HOST" };
      using (var compiler = new Microsoft.CSharp.CSharpCodeProvider())
      {
        var result = compiler.CompileAssemblyFromFile(parameters, Path.Combine(ServiceHost.SourceDirectory("Web"), "AspNetHost.Program.cs"));
        Assert.False(result.Errors.HasErrors, String.Join("\n", result.Errors.Cast<CompilerError>().Select(e => e.ToString())));
      }

      var port = ServerTestHelpers.FreePort();
      var xsp = ServerTestHelpers.Start("mono", "\"" + host + "\" 127.0.0.1 " + port + " \"" + site + "\"");
      try
      {
        Assert.Contains("Listening", xsp.StandardOutput.ReadLine() ?? xsp.StandardError.ReadToEnd());
        var url = "http://127.0.0.1:" + port + "/server.ashx/";
        HttpStatusCode status;
        var page = ServerTestHelpers.Get(url, out status, 10);
        Assert.True(status == HttpStatusCode.OK, page);
        Assert.Contains("ApiCalcService", page);

        var rodl = ServerTestHelpers.Get(url + "rodl", out status);
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Contains("ApiLibrary", rodl);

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
        ServerTestHelpers.Kill(xsp);
        xsp.Dispose();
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
