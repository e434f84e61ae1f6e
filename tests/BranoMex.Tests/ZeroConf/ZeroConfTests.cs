using System;
using System.Collections.Generic;
using System.Threading;
using BranoMex.SDK.Server;
using BranoMex.SDK.ZeroConf;
using Xunit;

namespace BranoMex.Tests.ZeroConf
{
  /// <summary>The service type the registration finds in this (user) assembly.</summary>
  [ZeroConfServiceType("_bmzctest._tcp")]
  public interface IZeroConfTestService
  {
  }

  /// <summary>
  /// Needs the mDNS daemon (avahi-daemon with libavahi-compat-libdnssd1), which .ci/run starts.
  /// </summary>
  [Collection("Network server")]
  public class ZeroConfTests
  {
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    private sealed class OpenChannel : IServerChannel, IZeroConfServerChannel
    {
      public bool Active { get { return true; } }
      /// <summary>
      /// AfterOpen is never raised and Active is always true, so the registration has to announce a
      /// channel that is already open when assigned.
      /// </summary>
      public event EventHandler AfterOpen;
      public event EventHandler BeforeClose;
      /// <summary>
      /// Raising BeforeClose is how the registration learns the channel has gone; the first test
      /// relies on it withdrawing the service.
      /// </summary>
      public void Close() { BeforeClose?.Invoke(this, EventArgs.Empty); }
      /// <summary>
      /// Only the advertised number is checked; nothing needs to listen on 8123.
      /// </summary>
      public int Port { get { return 8123; } }
      public string ChannelType { get { return "http"; } }
      public bool IsTlsEnabled { get { return false; } }
      public IEnumerable<string> Messages { get { return new[] { "bin", "json" }; } }
      /// <summary>
      /// Kept as a public field so that an object initializer, as in the equals-sign test, adds to
      /// it. That test then has both "region" and "key".
      /// </summary>
      public Dictionary<string, string> Parameters = new Dictionary<string, string> { { "region", "north" } };
      public IEnumerable<KeyValuePair<string, string>> CustomParameters
      {
        get { return Parameters; }
      }
    }

    private static ZeroConfBrowser Browse(string serverName, EventWaitHandle added, EventWaitHandle removed, List<ZeroConfService> found)
    {
      return Browse(name => name == serverName, added, removed, found);
    }

    private static ZeroConfBrowser Browse(Predicate<string> name, EventWaitHandle added, EventWaitHandle removed, List<ZeroConfService> found)
    {
      ZeroConfBrowser browser = new ZeroConfBrowser { Type = "_bmzctest._tcp." };
      // Events arrive on the browser's thread, hence the lock. Add comes before Set, so found[0]
      // is filled by the time WaitOne returns. Only the test's own name is accepted, because other
      // services of this type may be on the network.
      browser.ServiceAdded += (s, e) => { if (name(e.Service.Name)) { lock (found) found.Add(e.Service); added.Set(); } };
      browser.ServiceRemoved += (s, e) => { if (name(e.Service.Name)) removed.Set(); };
      browser.Active = true;
      return browser;
    }

    [Fact]
    public void RegisteredServiceAppearsToABrowserAndDisappearsWhenItsChannelCloses()
    {
      // The random 8-hex-digit suffix keeps a leftover or concurrent registration from being taken
      // for this one.
      string serverName = "bm-appear-" + Guid.NewGuid().ToString("N").Substring(0, 8);
      ManualResetEvent added = new ManualResetEvent(false), removed = new ManualResetEvent(false), succeeded = new ManualResetEvent(false);
      List<ZeroConfService> found = new List<ZeroConfService>();
      using (ZeroConfBrowser browser = Browse(serverName, added, removed, found))
      using (ZeroConfRegistration registration = new ZeroConfRegistration { ServerName = serverName })
      {
        registration.RegistrationSucceeded += (s, e) => succeeded.Set();
        Exception failure = null;
        // The failure is kept only for the assertion message.
        registration.RegistrationFailed += (s, e) => failure = e.Exception;
        OpenChannel channel = new OpenChannel();
        registration.ServerChannel = channel;
        Assert.True(succeeded.WaitOne(Wait), "registration not confirmed: " + failure);
        Assert.False(registration.IsRegistrationFailed);
        Assert.True(added.WaitOne(Wait), "browser did not see the service");
        Assert.Equal("_bmzctest._tcp.", found[0].Type);
        Assert.Equal("local.", found[0].Domain);

        channel.Close();
        Assert.True(removed.WaitOne(Wait), "browser did not see the service go");
        Assert.DoesNotContain(browser.Results, r => r.Name == serverName);
      }
    }

    [Fact]
    public void BrowsedServiceResolvesToItsHostPortAndTxtRecord()
    {
      string serverName = "bm-resolve-" + Guid.NewGuid().ToString("N").Substring(0, 8);
      ManualResetEvent added = new ManualResetEvent(false), removed = new ManualResetEvent(false);
      List<ZeroConfService> found = new List<ZeroConfService>();
      using (ZeroConfBrowser browser = Browse(serverName, added, removed, found))
      using (ZeroConfRegistration registration = new ZeroConfRegistration { ServerName = serverName })
      {
        registration.ServerChannel = new OpenChannel();
        Assert.True(added.WaitOne(Wait), "browser did not see the service");
        ZeroConfService service = found[0];

        Assert.True(service.TryResolve(Wait), "resolve failed");
        Assert.True(service.Resolved);
        Assert.Equal(8123, service.Port);
        Assert.False(string.IsNullOrEmpty(service.HostTarget));
        Assert.NotEmpty(service.Addresses);
        Assert.StartsWith(serverName + "._bmzctest._tcp.local", service.FullDomainName);
        // TXT values come back as bytes and are decoded as UTF-8. The messages are joined with ",
        // ".
        Assert.Equal("http", System.Text.Encoding.UTF8.GetString(service.TxtRecord["channel"]));
        Assert.Equal("off", System.Text.Encoding.UTF8.GetString(service.TxtRecord["tls"]));
        Assert.Equal("bin, json", System.Text.Encoding.UTF8.GetString(service.TxtRecord["messages"]));
        Assert.Equal("north", System.Text.Encoding.UTF8.GetString(service.TxtRecord["region"]));
        Assert.Equal("1", System.Text.Encoding.UTF8.GetString(service.TxtRecord["txtvers"]));
      }
    }

    [Fact]
    public void TxtRecordValueHoldingEqualsSignsResolvesWhole()
    {
      string serverName = "bm-txt-" + Guid.NewGuid().ToString("N").Substring(0, 8);
      ManualResetEvent added = new ManualResetEvent(false), removed = new ManualResetEvent(false);
      List<ZeroConfService> found = new List<ZeroConfService>();
      using (ZeroConfBrowser browser = Browse(serverName, added, removed, found))
      using (ZeroConfRegistration registration = new ZeroConfRegistration { ServerName = serverName })
      {
        // A value ending in "==" checks that a TXT entry is split at its first '=' only.
        registration.ServerChannel = new OpenChannel { Parameters = { { "key", "c2lnbg==" } } };
        Assert.True(added.WaitOne(Wait), "browser did not see the service");
        ZeroConfService service = found[0];

        Assert.True(service.TryResolve(Wait), "resolve failed");
        Assert.Equal("c2lnbg==", System.Text.Encoding.UTF8.GetString(service.TxtRecord["key"]));
        Assert.Equal("north", System.Text.Encoding.UTF8.GetString(service.TxtRecord["region"]));
      }
    }

    [Fact]
    public void ServerStartedWithZeroConfIsFoundByABrowserUntilItStops()
    {
      int port = BranoMex.Tests.Server.ServerTestHelpers.FreePort();
      NetworkServerConfiguration configuration = new NetworkServerConfiguration();
      configuration.ServerChannel.Port = port;
      configuration.ServerChannel.EnableZeroConf = true;
      NetworkServer server = new NetworkServer();
      server.SetupServer(configuration);
      ManualResetEvent added = new ManualResetEvent(false), removed = new ManualResetEvent(false);
      List<ZeroConfService> found = new List<ZeroConfService>();
      // The server announces itself under the machine's name; the other tests' names start with "bm-".
      using (ZeroConfBrowser browser = Browse(name => !name.StartsWith("bm-"), added, removed, found))
      {
        server.Start();
        try
        {
          Assert.True(added.WaitOne(Wait), "browser did not find the server");
          Assert.True(found[0].TryResolve(Wait), "resolve failed");
          Assert.Equal(port, found[0].Port);
        }
        finally
        {
          server.Stop();
        }
        // Checked after the finally, so the service's removal is asserted only when the lookups
        // above passed.
        Assert.True(removed.WaitOne(Wait), "browser did not see the server go");
      }
    }

    [Fact]
    public void ResolvingAServiceThatIsNotThereTimesOutUnresolved()
    {
      ZeroConfService service = new ZeroConfService("local.", "bm-nobody-" + Guid.NewGuid().ToString("N").Substring(0, 8), "_bmzctest._tcp.");
      DateTime start = DateTime.UtcNow;
      Assert.False(service.TryResolve(TimeSpan.FromSeconds(1)));
      // The 0.9 s lower bound allows for timer coarseness, and the 5 s upper bound shows the
      // timeout was honoured.
      Assert.InRange(DateTime.UtcNow - start, TimeSpan.FromSeconds(0.9), TimeSpan.FromSeconds(5));
      Assert.False(service.Resolved);
      Assert.Null(service.HostTarget);
    }
  }
}
