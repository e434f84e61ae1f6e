using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using BranoMex.DataAbstract;
using BranoMex.DataAbstract.Server;
using BranoMex.Tests.DataAbstractServer;
using Xunit;

namespace BranoMex.Tests.DataAbstract
{
  /// <summary>
  /// The client side of Data Abstract against the running program: RemoteDataAdapter, RemoteCommand
  /// and the briefcase over its HTTP channel, LocalDataAdapter in this process.
  /// </summary>
  [Collection("Data Abstract program")]
  public class RemoteDataAdapterTests
  {
    private readonly SampleProgram fProgram;

    public RemoteDataAdapterTests(SampleProgram program)
    {
      fProgram = program;
    }

    /// <summary>
    /// Begins behind the licence check: the adapter is made without running its checking
    /// constructor, then set up as that constructor does, and logged in.
    /// </summary>
    private RemoteDataAdapter Adapter(string connection = "PostgreSQL")
    {
      var adapter = (RemoteDataAdapter)FormatterServices.GetUninitializedObject(typeof(RemoteDataAdapter));
      typeof(BaseDataAdapter).GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(bool) }, null).Invoke(adapter, new object[] { true });
      typeof(RemoteDataAdapter).GetMethod("InitializeInstance", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(adapter, null);
      adapter.TargetUrl = "http://127.0.0.1:" + fProgram.Port + "/bin";
      adapter.DataServiceName = "SampleService";
      adapter.LoginServiceName = "SampleLoginService";
      Assert.True(adapter.Login("User Id=demo;Password=demo;Connection=" + connection));
      return adapter;
    }

    [Fact]
    public void AdapterRefusesToConstructWithoutALicenceKey()
    {
      Assert.Throws<LicenseException>(() => new RemoteDataAdapter("http://127.0.0.1:8099/bin"));
    }

    [Fact]
    public void AdapterWithoutServiceOrUrlReportsItsSettings()
    {
      var adapter = (RemoteDataAdapter)FormatterServices.GetUninitializedObject(typeof(RemoteDataAdapter));
      var error = Assert.Throws<DACommunicationException>(() => adapter.ReadSchema(false));
      Assert.Contains("TargetUri is not set", error.Message);
    }

    [Fact]
    public void FillsUpdatesAndReportsTheFailedChange()
    {
      var adapter = Adapter();
      Assert.NotNull(adapter.Schema.FindDataset("Orders").Fields.FindItem("customer_id"));
      var data = new DataSet();
      adapter.Fill(data, new[] { "Customers", "Orders" });
      Assert.Contains(data.Tables["Customers"].Rows.Cast<DataRow>(), r => (string)r["name"] == "Beta Works");
      Assert.True(data.Tables["Orders"].Rows.Count >= 4);

      string name = "Adapter " + Guid.NewGuid().ToString("N").Substring(0, 8);
      var customers = data.Tables["Customers"];
      DataRow added = customers.NewRow();
      added["name"] = name;
      added["city"] = "Opava";
      customers.Rows.Add(added);
      DataRow order = data.Tables["Orders"].Rows[0];
      order["amount"] = -1m;

      var error = Assert.Throws<DAUpdatesFailedException>(() => adapter.Update(data));
      Assert.Single(error.Changes);
      Assert.True(order.HasErrors);
      Assert.True(Convert.ToInt32(added["id"]) > 0);
      Assert.NotEqual(DBNull.Value, added["created"]);
      Assert.Equal(DataRowState.Unchanged, added.RowState);

      var again = new DataSet();
      adapter.Fill(again, new[] { "Customers" });
      Assert.Contains(again.Tables["Customers"].Rows.Cast<DataRow>(), r => (string)r["name"] == name && Convert.ToInt32(r["id"]) == Convert.ToInt32(added["id"]));
    }

    [Theory]
    [InlineData("PostgreSQL")]
    [InlineData("MariaDB")]
    public void RemoteCommandSendsInputAndReturnsOutputParameters(string connection)
    {
      var command = new RemoteCommand { RemoteService = Adapter(connection).RemoteService };
      command.ExecuteCall.SetupExtendedRequest();
      DataParameter[] output;
      command.Execute("CountOrders", new[] { new DataParameter("CustomerId", 1) }, out output);
      Assert.Equal(2, Convert.ToInt32(output.Single(p => p.Name == "Total").Value));
    }

    [Fact]
    public void RemoteCommandWithTheStandardRequestRefusesToGiveOutputParameters()
    {
      DataParameter[] output;
      var error = Assert.Throws<DACommunicationException>(() => new RemoteCommand().Execute("CountOrders", new DataParameter[0], out output));
      Assert.Contains("IncomingParametersParameter", error.Message);
    }

    [Fact]
    public void LocalAdapterFillsTheSameRowsAsTheChannel()
    {
      LocalAccessTests.LoadProgramInProcess(fProgram);
      var sessionId = Guid.NewGuid();
      BranoMex.SDK.Server.Engine.SessionManager.GetSession(sessionId)["Connection"] = "PostgreSQL";
      var local = new DataSet();
      new LocalDataAdapter("SampleService", sessionId).Fill(local, new[] { "Customers", "Orders" });
      var remote = new DataSet();
      Adapter().Fill(remote, new[] { "Customers", "Orders" });
      foreach (string table in new[] { "Customers", "Orders" })
        Assert.Equal(Rows(remote.Tables[table]), Rows(local.Tables[table]));
    }

    private static string[] Rows(DataTable table)
    {
      return table.Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)).OrderBy(r => r).ToArray();
    }

    [Fact]
    public void BriefcaseKeepsWhatTheServerFilled()
    {
      var data = new DataSet();
      Adapter().Fill(data, new[] { "Customers", "Orders" });
      data.Tables["Customers"].Rows[0]["city"] = "Changed";
      string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".daBriefcase");
      try
      {
        var briefcase = new FileBriefcase(file);
        foreach (DataTable table in data.Tables)
          briefcase.AddTable(table);
        briefcase.WriteBriefcase();

        var loaded = new DataSet();
        new FileBriefcase(file, true).Fill(loaded);
        foreach (DataTable table in data.Tables)
          Assert.Equal(Rows(table), Rows(loaded.Tables[table.TableName]));
        Assert.Equal("Changed", loaded.Tables["Customers"].GetChanges(DataRowState.Modified).Rows[0]["city"]);
      }
      finally
      {
        File.Delete(file);
      }
    }
  }
}
