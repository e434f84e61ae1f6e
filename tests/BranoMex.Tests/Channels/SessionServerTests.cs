using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using BranoMex.SDK;
using BranoMex.SDK.Server;
using BranoMex.Tests.Server;
using Xunit;

namespace BranoMex.Tests.Channels
{
  /// <summary>
  /// Two session managers (as two application servers would have) share their sessions through the
  /// session server stand-in running as its own process; the sessions expire after its timeout.
  /// </summary>
  [Collection("Network server")]
  public class SessionServerTests : IDisposable
  {
    /// <summary>
    /// The timeout is in seconds. The session server gets it on its command line, and the master
    /// managers get it through Timeout.
    /// </summary>
    private const int TIMEOUT = 2;
    private readonly int fPort = ServerTestHelpers.FreePort();
    private readonly Process fSessionServer;

    public SessionServerTests()
    {
      // CodeBase is turned into a local path of the test assembly, so the search below starts from
      // where the tests run.
      var exe = FindSessionServer(new Uri(typeof(SessionServerTests).Assembly.CodeBase).LocalPath);
      fSessionServer = ServerTestHelpers.Start("mono", "\"" + exe + "\" " + fPort + " " + TIMEOUT, true);
      // This blocks until the session server prints its readiness line, so no test connects too
      // early.
      Assert.Contains("running", fSessionServer.StandardOutput.ReadLine());
    }

    public void Dispose()
    {
      ServerTestHelpers.Kill(fSessionServer);
      fSessionServer.Dispose();
    }

    private static string FindSessionServer(string start)
    {
      // The search walks up from the start directory, and the nearest ancestor holding
      // stubs/SessionServer/bin wins.
      for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
      {
        var bin = Path.Combine(dir.FullName, "stubs", "SessionServer", "bin");
        if (Directory.Exists(bin))
          return Directory.GetFiles(bin, "SessionServer.exe", SearchOption.AllDirectories).OrderByDescending(File.GetLastWriteTimeUtc).First();
      }
      throw new FileNotFoundException("SessionServer.exe");
    }

    private IpSuperTcpClientChannel Channel()
    {
      return new IpSuperTcpClientChannel { Hostname = "127.0.0.1", Port = fPort };
    }

    [Fact]
    public void OlympiaSessionMadeByOneServerIsSeenByAnotherAndExpires()
    {
      // A fresh application id keeps sessions made by other tests out of GetAllSessions.
      var application = Guid.NewGuid();
      using (var firstChannel = Channel())
      using (var secondChannel = Channel())
      using (var first = new OlympiaServerSessionManager { ApplicationId = application, Channel = firstChannel })
      using (var second = new OlympiaServerSessionManager { ApplicationId = application, Channel = secondChannel })
      {
        var id = Guid.NewGuid();
        var session = first.GetSession(id);
        session["user"] = "ann";
        // The session is released before the second manager looks it up, and the lookup below
        // expects the stored value.
        first.ReleaseSession(session);

        var seen = second.GetExistingSession(id, false);
        Assert.NotNull(seen);
        Assert.Equal("ann", seen["user"]);
        // The list holds this one id only because the application id is new.
        Assert.Equal(new[] { id }, second.GetAllSessions());

        // The sleep is the 2 second timeout plus 2 seconds of margin: (2 + 2) * 1000 = 4000 ms.
        Thread.Sleep((TIMEOUT + 2) * 1000);
        Assert.Null(second.GetExistingSession(id, false));
        Assert.Empty(first.GetAllSessions());
      }
    }

    [Fact]
    public void MasterServerSessionMadeByOneServerIsSeenByAnotherAndExpires()
    {
      using (var firstChannel = Channel())
      using (var secondChannel = Channel())
      using (var first = new MasterServerSessionManager { Timeout = TIMEOUT, Channel = firstChannel })
      using (var second = new MasterServerSessionManager { Timeout = TIMEOUT, Channel = secondChannel })
      {
        var id = Guid.NewGuid();
        var session = first.GetSession(id);
        session["user"] = "bob";
        first.ReleaseSession(session);

        var seen = second.GetExistingSession(id, false);
        Assert.NotNull(seen);
        Assert.Equal("bob", seen["user"]);

        Thread.Sleep((TIMEOUT + 2) * 1000);
        Assert.Null(second.GetExistingSession(id, false));
      }
    }

    [Fact]
    public void ServerConfiguredForOlympiaKeepsSessionsAndEventQueuesThere()
    {
      var application = Guid.NewGuid();
      var port = ServerTestHelpers.FreePort();
      var configuration = new NetworkServerConfiguration();
      configuration.ServerChannel.ChannelType = ServerChannelType.SuperTcp;
      configuration.ServerChannel.Port = port;
      configuration.SessionManager.ManagerType = SessionManagerType.Olympia;
      configuration.SessionManager.OlympiaHost = "127.0.0.1";
      // Sessions are kept by the session server started for this class, not in the network server.
      configuration.SessionManager.OlympiaPort = fPort;
      configuration.SessionManager.OlympiaApplicationId = application;
      var server = new NetworkServer();
      server.SetupServer(configuration);
      server.Start();
      var listenerId = Guid.NewGuid();
      var speakerId = Guid.NewGuid();
      var listening = new IpSuperTcpClientChannel { Hostname = "127.0.0.1", Port = port, ClientID = listenerId };
      var speaking = new IpSuperTcpClientChannel { Hostname = "127.0.0.1", Port = port, ClientID = speakerId };
      try
      {
        var listener = new ChatListener();
        // No poll interval is set, since super TCP pushes events.
        var receiver = new EventReceiver { Channel = listening, Message = new BinMessage { ClientID = listenerId } };
        receiver.RegisterEventHandler(listener, typeof(IChatEvents));
        Call(listening, listenerId, "Subscribe", null);
        Call(speaking, speakerId, "Say", "through olympia");
        Assert.True(listener.Arrived.WaitOne(15000), "no event arrived");
        Assert.Contains("through olympia", listener.Received);

        // Another server's manager sees the session the call made.
        using (var channel = Channel())
        using (var other = new OlympiaServerSessionManager { ApplicationId = application, Channel = channel })
          Assert.Equal(true, other.GetExistingSession(listenerId, false)["subscribed"]);
      }
      finally
      {
        listening.Dispose();
        speaking.Dispose();
        // This server is not the class field, so it is stopped here rather than in Dispose.
        server.Stop();
      }
    }

    private static void Call(ClientChannel channel, Guid clientId, string method, string text)
    {
      var message = new BinMessage { ClientID = clientId };
      message.InitializeRequestMessage(channel, "ChatLibrary", "ChatService", method);
      if (text != null)
        message.WriteUtf8String("text", text);
      message.FinalizeMessage();
      channel.Dispatch(message);
    }
  }
}
