using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using BranoMex.DataAbstract;
using BranoMex.DataAbstract.Expressions;
using BranoMex.DataAbstract.Schema;
using BranoMex.DataAbstract.Server;
using BranoMex.SDK.Server;
using BranoMex.SDK.Types;
using Xunit;
using Engine = BranoMex.DataAbstract.Server.Engine;

namespace BranoMex.Tests.DataAbstractServer
{
  /// <summary>
  /// The program's sample service acquired in this process through the local service activator that
  /// the Data Abstract registration puts in the container, as a server's own code calls it, next to
  /// the same service over the channel.
  /// </summary>
  [Collection("Data Abstract program")]
  public class LocalAccessTests
  {
    private readonly SampleProgram fProgram;

    public LocalAccessTests(SampleProgram program)
    {
      fProgram = program;
    }

    /// <summary>
    /// The rows are sorted so that the two ways of fetching the data may return them in different
    /// orders. Each row becomes "id name amount".
    /// </summary>
    private static string[] Names(Binary data)
    {
      var table = new DataTable();
      new Bin2DataStreamer().ReadDataTable(data, "CityOrders", table, true);
      return table.Rows.Cast<DataRow>().Select(r => r["id"] + " " + r["name"] + " " + r["amount"]).OrderBy(n => n).ToArray();
    }

    /// <summary>The Data Abstract configuration, connections and services of the program, in this process.</summary>
    internal static void LoadProgramInProcess(SampleProgram program)
    {
      BranoMex.DataAbstract.Server.Configuration.LoadFromResource();
      // These guards let the method run again within the collection without registering a second
      // connection manager or replacing the session manager.
      if (!Engine.IsConnectionManagerRegistered)
        new ConnectionManager(true).LoadFromFile(Path.Combine(program.ProgramDirectory, "BranoMex.Server.daConnections"));
      // The program's executable is loaded so that its service can be found by the name
      // "SampleService".
      Assembly.LoadFrom(Path.Combine(program.ProgramDirectory, "BranoMex.Server.exe"));
      if (BranoMex.SDK.Server.Engine.SessionManager == null)
        BranoMex.SDK.Server.Engine.SessionManager = new MemorySessionManager();
    }

    [Fact]
    public void LocalServiceGivesWhatTheChannelGives()
    {
      LoadProgramInProcess(fProgram);
      var sessionId = Guid.NewGuid();
      // The session names the same connection as the client login below, so both paths read the
      // same database.
      BranoMex.SDK.Server.Engine.SessionManager.GetSession(sessionId)["Connection"] = "MariaDB";
      var request = new TableRequestInfo[] { new TableRequestInfoV5 { IncludeSchema = true, MaxRecords = -1, Parameters = new[] { new DataParameter("City", "Brno") } } };

      var container = new SimpleContainer();
      container.RegisterDataAbstract();
      var activator = (ILocalServiceActivator)container.GetInstance(typeof(ILocalServiceActivator));
      var service = (IDataAbstractLocalServiceAccess)activator.AcquireService("SampleService", sessionId);
      var local = new Binary();
      try
      {
        var streamer = new Bin2DataStreamer();
        streamer.InitializeStreamer(local, StreamerInitialization.Write);
        service.GetData(new[] { "CityOrders" }, request, streamer);
        // The streamer is finalized before the buffer is read back by Names.
        streamer.FinalizeStreamer();
      }
      finally
      {
        // The service goes back to the activator even when GetData throws.
        activator.ReleaseService(service, sessionId);
      }

      var client = fProgram.Login("MariaDB");
      Assert.Equal(Names(client.Service.GetData(new[] { "CityOrders" }, request)), Names(local));
      // With a delta of 0 the command changes no amounts, so both calls see the same data, and so
      // do the other tests.
      Assert.Equal(client.Service.ExecuteCommand("RaiseAmount", new[] { new DataParameter("Delta", 0m), new DataParameter("CustomerId", 1) }),
        new LocalCommand("SampleService", sessionId).Execute("RaiseAmount", new DataParameter("Delta", 0m), new DataParameter("CustomerId", 1)));
    }
  }
}
