using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using BranoMex.SDK;
using BranoMex.SDK.Server;
using BranoMex.Tests.HttpApi;
using BranoMex.Tests.Server;
using Xunit;

namespace BranoMex.Tests.Tls
{
  /// <summary>
  /// https and supertcps: 007's client channels talk TLS to the server's socket HTTP and super TCP
  /// channels, with the certificate of a file named in app.config, and with a file the
  /// certificate watcher reloads.
  /// </summary>
  [Collection("Network server")]
  public class TlsTests : IDisposable
  {
    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets a folder of its own.
    /// </summary>
    private readonly string fFolder = Path.Combine(Path.GetTempPath(), "bmtls-" + Guid.NewGuid().ToString("N"));

    public TlsTests()
    {
      Directory.CreateDirectory(fFolder);
    }

    public void Dispose()
    {
      try
      {
        Directory.Delete(fFolder, true);
      }
      catch (IOException)
      {
      }
    }

    /// <summary>A self-signed certificate with its key in a PFX file without password (openssl).</summary>
    private string MakeCertificate(string name)
    {
      var key = Path.Combine(fFolder, name + ".key");
      var pem = Path.Combine(fFolder, name + ".pem");
      var pfx = Path.Combine(fFolder, name + ".pfx");
      // -nodes leaves the key unencrypted, so the pkcs12 step can read it without a passphrase.
      // The CN is the given name, so "first" and "second" are distinct certificates.
      Run("req -x509 -newkey rsa:2048 -nodes -days 2 -subj /CN=" + name + " -keyout \"" + key + "\" -out \"" + pem + "\"");
      Run("pkcs12 -export -passout pass: -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1 -inkey \"" + key + "\" -in \"" + pem + "\" -out \"" + pfx + "\"");
      return pfx;
    }

    private static void Run(string arguments)
    {
      using (var process = ServerTestHelpers.Start("openssl", arguments))
      {
        // Both streams are drained before waiting so that the exit code and the error text are
        // available.
        process.StandardOutput.ReadToEnd();
        var error = process.StandardError.ReadToEnd();
        Assert.True(process.WaitForExit(60000) && process.ExitCode == 0, error);
      }
    }

    private static string Thumbprint(string pfx)
    {
      return new X509Certificate2(pfx, (string)null).Thumbprint;
    }

    /// <summary>Calls the service over https and returns the thumbprint the server showed.</summary>
    private static string CallOverHttps(int port, string service, string library)
    {
      // A connection of its own each call, so each call sees the certificate the server has now.
      var channel = new IpHttpClientChannel { TargetUrl = "https://127.0.0.1:" + port + "/bin", KeepAlive = false, UseConnectionPooling = false };
      return Call(channel, channel.SslOptions, service, library);
    }

    private static string Call(ClientChannel channel, BranoMex.InternetPack.SslConnectionFactory ssl, string service, string library)
    {
      string seen = null;
      ssl.ValidateRemoteCertificate += (sender, e) =>
      {
        seen = new X509Certificate2(e.Certificate).Thumbprint;
        // The self-signed certificate is accepted here and its thumbprint recorded. This handler
        // runs only during a handshake, so a reused connection would leave seen null.
        e.Cancel = false;
      };
      var message = new BinMessage();
      message.InitializeRequestMessage(channel, library, service, "Sum");
      // The parameter names differ by library: CalcLibrary takes A and B, the others take a and b.
      message.WriteInt32(library == "CalcLibrary" ? "A" : "a", 20);
      message.WriteInt32(library == "CalcLibrary" ? "B" : "b", 22);
      message.FinalizeMessage();
      channel.Dispatch(message);
      Assert.Equal(42, message.ReadInt32("Result"));
      return seen;
    }

    [Fact]
    public void ProgramServesHttpsWithCertificateFileOfItsConfiguration()
    {
      var pfx = MakeCertificate("localhost");
      var port = ServerTestHelpers.FreePort();
      using (new ServiceHost(ServiceHost.Config("Http", port, "    <SslOptions useTLS=\"true\" certificateFile=\"" + pfx + "\" />")))
        Assert.Equal(Thumbprint(pfx), CallOverHttps(port, "ApiCalcService", "ApiLibrary"));
    }

    [Fact]
    public void ProgramServesHttpsWithAGeneratedCertificate()
    {
      var port = ServerTestHelpers.FreePort();
      using (new ServiceHost(ServiceHost.Config("Http", port, "    <SslOptions useTLS=\"true\" generateCertificate=\"true\" />")))
        Assert.NotNull(CallOverHttps(port, "ApiCalcService", "ApiLibrary"));
    }

    [Fact]
    public void ProgramServesSuperTcpsWithCertificateFileOfItsConfiguration()
    {
      var pfx = MakeCertificate("localhost");
      var port = ServerTestHelpers.FreePort();
      using (new ServiceHost(ServiceHost.Config("SuperTcp", port, "    <SslOptions useTLS=\"true\" certificateFile=\"" + pfx + "\" />")))
      using (var channel = new IpSuperTcpClientChannel { TargetUrl = "supertcps://127.0.0.1:" + port + "/bin" })
        Assert.Equal(Thumbprint(pfx), Call(channel, channel.SslOptions, "ApiCalcService", "ApiLibrary"));
    }

    [Fact]
    public void ChangedCertificateFileIsPickedUp()
    {
      var file = Path.Combine(fFolder, "server.pfx");
      var first = MakeCertificate("first");
      var second = MakeCertificate("second");
      File.Copy(first, file);

      var port = ServerTestHelpers.FreePort();
      var configuration = new NetworkServerConfiguration();
      configuration.ServerChannel.ChannelType = ServerChannelType.Http;
      configuration.ServerChannel.Port = port;
      configuration.Security = new SecurityConfiguration(true, file, null, null, null);
      var server = new NetworkServer();
      server.SetCertificateWatcher(new CertificateWatcherFactory(1));
      server.SetupServer(configuration);
      server.Start();
      try
      {
        Assert.Equal(Thumbprint(first), CallOverHttps(port, "CalcService", "CalcLibrary"));
        File.Copy(second, file, true);
        string seen = null;
        // Polls for up to 40 × 250 ms = 10 s until the watcher has reloaded the replaced file.
        // Each call opens a new connection, so each one shows the certificate in use at that
        // moment.
        for (int i = 0; i < 40 && seen != Thumbprint(second); i++)
        {
          Thread.Sleep(250);
          seen = CallOverHttps(port, "CalcService", "CalcLibrary");
        }
        Assert.Equal(Thumbprint(second), seen);
      }
      finally
      {
        // Stopped in finally so the port and the server are freed for the next test in the
        // collection.
        server.Stop();
      }
    }
  }
}
