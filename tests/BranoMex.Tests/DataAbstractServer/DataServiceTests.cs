using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Text;
using System.Linq;
using BranoMex.Common.Collections;
using BranoMex.DataAbstract;
using BranoMex.DataAbstract.Expressions;
using BranoMex.DataAbstract.Schema;
using BranoMex.DataAbstract.Server;
using BranoMex.SDK.Rodl;
using BranoMex.SDK.Rodl.CodeGen;
using BranoMex.SDK.Types;
using Microsoft.CSharp;
using Xunit;

namespace BranoMex.Tests.DataAbstractServer
{
  /// <summary>
  /// The sample service of the running program, called as a client program calls it (007's
  /// channel and message, 004's proxies and streamer), on each database.
  /// </summary>
  [Collection("Data Abstract program")]
  public class DataServiceTests
  {
    private readonly SampleProgram fProgram;

    public DataServiceTests(SampleProgram program)
    {
      fProgram = program;
    }

    private static DataTable Read(Binary data, string table)
    {
      var result = new DataTable();
      new Bin2DataStreamer().ReadDataTable(data, table, result, true);
      return result;
    }

    private static WhereExpression Equal(string field, object value, DataType type)
    {
      return new BinaryExpression(new FieldExpression(field), new ConstantExpression(value, type), BinaryOperator.Equal);
    }

    [Theory]
    [InlineData("PostgreSQL")]
    [InlineData("MariaDB")]
    public void LogsInAndGetsSchemaAndData(string connection)
    {
      Assert.False(fProgram.Login(connection, "wrong").LoggedIn);
      var login = new MultiDbLoginServiceV5_Proxy(new BranoMex.SDK.BinMessage(), new BranoMex.SDK.IpHttpClientChannel { TargetUrl = "http://127.0.0.1:" + fProgram.Port + "/bin" }, "SampleLoginService");
      Assert.Equal(new[] { "PostgreSQL", "MariaDB" }, login.GetConnectionNames());
      Assert.Equal("PostgreSQL", login.GetDefaultConnectionName());
      var client = fProgram.Login(connection);
      Assert.True(client.LoggedIn);
      var service = client.Service;

      var schema = new ServiceSchema();
      new BranoMex.Common.Xml.AdvancedXmlSerializer().DeserializeXml(schema, service.GetSchema(""));
      Assert.NotNull(schema.FindDataset("Orders"));
      Assert.Empty(schema.DataTables["Orders"].Statements);

      var data = service.GetData(new[] { "Customers", "Orders", "CityOrders" }, new TableRequestInfo[] {
        new TableRequestInfoV5 { IncludeSchema = true, MaxRecords = -1, WhereClause = Equal("city", "Praha", DataType.String).ToXmlNode() },
        new TableRequestInfoV5 { IncludeSchema = true, MaxRecords = 2 },
        new TableRequestInfoV5 { IncludeSchema = true, MaxRecords = -1, Parameters = new[] { new DataParameter("City", "Praha") } } });
      Assert.Equal(new[] { "Beta Works" }, Read(data, "Customers").Rows.Cast<DataRow>().Select(r => (string)r["name"]).Distinct());
      Assert.Equal(2, Read(data, "Orders").Rows.Count);
      Assert.All(Read(data, "CityOrders").Rows.Cast<DataRow>(), r => Assert.Equal("Beta Works", r["name"]));
    }

    [Theory]
    [InlineData("PostgreSQL")]
    [InlineData("MariaDB")]
    public void FiltersWithXorAndNotEqualToNotNull(string connection)
    {
      var service = fProgram.Login(connection).Service;
      Func<WhereExpression, string[]> names = where => Read(service.GetData(new[] { "Customers" }, new TableRequestInfo[] {
        new TableRequestInfoV5 { IncludeSchema = true, MaxRecords = -1, WhereClause = where.ToXmlNode() } }), "Customers")
        .Rows.Cast<DataRow>().Select(r => (string)r["name"]).ToArray();
      Assert.Equal(new[] { "Gamma Foods" }, names(new BinaryExpression(Equal("city", "Brno", DataType.String), Equal("name", "Alpha Trading", DataType.String), BinaryOperator.Xor)));
      // city <> NOT NULL keeps the rows whose city is null
      var noCity = new BinaryExpression(new FieldExpression("city"), new UnaryExpression(new NullExpression(), UnaryOperator.Not), BinaryOperator.NotEqual);
      Assert.Equal(new[] { "Beta Works" }, names(new BinaryExpression(noCity, Equal("name", "Beta Works", DataType.String), BinaryOperator.Or)));
    }

    [Fact]
    public void RefusesDataWithoutLogin()
    {
      var client = new SampleProgram.Client(new BranoMex.SDK.IpHttpClientChannel { TargetUrl = "http://127.0.0.1:" + fProgram.Port + "/bin" }, new BranoMex.SDK.BinMessage());
      Assert.ThrowsAny<Exception>(() => client.Service.GetSchema(""));
    }

    [Fact]
    public void LogsOutWithAReplyAndEndsTheSession()
    {
      var client = fProgram.Login("PostgreSQL");
      Assert.True(client.LoggedIn);
      new MultiDbLoginServiceV5_Proxy(client.Message, client.Channel, "SampleLoginService").Logout();
      Assert.ThrowsAny<Exception>(() => client.Service.GetSchema(""));
    }

    [Fact]
    public void JsonCallsWithoutClientIdGetNoOtherCallersSession()
    {
      using (var web = new WebClient())
      {
        Func<string, string, string> call = (method, parameters) =>
          web.UploadString("http://127.0.0.1:" + fProgram.Port + "/json", "{\"method\":\"" + method + "\",\"params\":" + parameters + ",\"id\":\"1\"}");
        Assert.Contains("\"result\":true", call("SampleLoginService.LoginEx", "{\"aLoginString\":\"User Id=demo;Password=demo\"}"));
        Assert.Contains("\"error\"", call("SampleService.GetSchema", "{\"aFilter\":\"\"}"));
      }
    }

    [Theory]
    [InlineData("PostgreSQL")]
    [InlineData("MariaDB")]
    public void AppliesDeltaAndReportsTheFailedChange(string connection)
    {
      var service = fProgram.Login(connection).Service;
      var schema = new ServiceSchema();
      new BranoMex.Common.Xml.AdvancedXmlSerializer().DeserializeXml(schema, service.GetSchema(""));
      string name = "Delta " + Guid.NewGuid().ToString("N").Substring(0, 8);

      // a row to update and one to delete, then one change of each kind and one that breaks NOT NULL
      var setup = new Delta(schema.DataTables["Customers"]);
      for (int i = 1; i <= 2; i++)
      {
        var change = setup.Add(i);
        change.Type = ChangeType.Insert;
        change.NewValues["id"] = -i; change.NewValues["name"] = name + i; change.NewValues["city"] = "Ostrava";
      }
      setup = Update(service, schema, setup);
      int[] ids = setup.Select(c => Convert.ToInt32(c.NewValues["id"])).ToArray();
      Assert.All(ids, id => Assert.True(id > 0));
      Assert.All(setup, c => Assert.NotNull(c.NewValues["created"]));

      var delta = new Delta(schema.DataTables["Customers"]);
      var insert = delta.Add(1); insert.Type = ChangeType.Insert;
      insert.NewValues["id"] = -1; insert.NewValues["name"] = name + "3"; insert.NewValues["city"] = "Plzeň";
      var update = delta.Add(2); update.Type = ChangeType.Update;
      update.OldValues["id"] = ids[0]; update.NewValues["id"] = ids[0]; update.OldValues["name"] = name + "1"; update.NewValues["name"] = name + "1"; update.OldValues["city"] = "Ostrava"; update.NewValues["city"] = "Zlín";
      var bad = delta.Add(3); bad.Type = ChangeType.Insert;
      bad.NewValues["id"] = -2; bad.NewValues["name"] = null; bad.NewValues["city"] = "Nowhere";
      var delete = delta.Add(4); delete.Type = ChangeType.Delete;
      delete.OldValues["id"] = ids[1]; delete.OldValues["name"] = name + "2"; delete.OldValues["city"] = "Ostrava";
      var result = Update(service, schema, delta);

      var failed = result.Single(c => c.Status == ChangeStatus.Failed);
      Assert.Equal("Nowhere", failed.NewValues["city"]);
      Assert.Contains("name", failed.Message);
      var rows = Read(service.GetData(new[] { "Customers" }, new TableRequestInfo[] { new TableRequestInfoV5 { IncludeSchema = true, MaxRecords = -1 } }), "Customers")
        .Rows.Cast<DataRow>().Where(r => ((string)r["name"]).StartsWith(name)).ToDictionary(r => (string)r["name"], r => (string)r["city"]);
      Assert.Equal("Zlín", rows[name + "1"]);
      Assert.False(rows.ContainsKey(name + "2"));
      Assert.Equal("Plzeň", rows[name + "3"]);
    }

    private static Delta Update(DataAbstractService_Proxy service, ServiceSchema schema, Delta delta)
    {
      var streamer = new Bin2DataStreamer();
      var request = new Binary();
      streamer.InitializeStreamer(request, StreamerInitialization.Write);
      streamer.WriteDelta(delta);
      streamer.FinalizeStreamer();
      var answer = service.UpdateData(request);
      var result = new Delta(schema.DataTables[delta.Name]);
      streamer.InitializeStreamer(answer, StreamerInitialization.Read);
      streamer.ReadDelta(result);
      streamer.FinalizeStreamer();
      return result;
    }

    [Theory]
    [InlineData("PostgreSQL")]
    [InlineData("MariaDB")]
    public void ExecutesCommandAndGivesTableAndCommandSchema(string connection)
    {
      var service = fProgram.Login(connection).Service;
      Assert.Equal(0, service.ExecuteCommand("RaiseAmount", new[] { new DataParameter("Delta", 0m), new DataParameter("CustomerId", -1) }));
      Assert.True(service.ExecuteCommand("RaiseAmount", new[] { new DataParameter("Delta", 0m), new DataParameter("CustomerId", 1) }) >= 2);
      Assert.Contains("customer_id", service.GetTableSchema(new[] { "Orders" }));
      Assert.Contains("CustomerId", service.GetCommandSchema(new[] { "RaiseAmount" }));
    }

    [Theory]
    [InlineData("PostgreSQL")]
    [InlineData("MariaDB")]
    public void RunsDASqlOverSchemaTablesAndRefusesOthers(string connection)
    {
      var service = fProgram.Login(connection).Service;
      Func<string, Binary> query = sql => service.GetData(new[] { "Joined" }, new TableRequestInfo[] { new TableRequestInfoV6 { Sql = sql, IncludeSchema = true, MaxRecords = -1 } });
      var rows = Read(query("SELECT c.name, o.amount FROM Customers c INNER JOIN Orders o ON o.customer_id = c.id WHERE c.city = 'Brno' AND o.id <= 4 ORDER BY o.amount"), "Joined")
        .Rows.Cast<DataRow>().ToList();
      Assert.Equal(new[] { "Gamma Foods", "Alpha Trading", "Alpha Trading" }, rows.Select(r => (string)r["name"]));
      Assert.ThrowsAny<Exception>(() => query("SELECT login FROM users"));
      Assert.ThrowsAny<Exception>(() => query("SELECT c.password FROM Customers c"));
    }

    [Theory]
    [InlineData("PostgreSQL")]
    [InlineData("MariaDB")]
    public void RunsDASqlWithGroupByAndHaving(string connection)
    {
      var service = fProgram.Login(connection).Service;
      var data = service.GetData(new[] { "Cities" }, new TableRequestInfo[] { new TableRequestInfoV6 { IncludeSchema = true, MaxRecords = -1,
        Sql = "SELECT c.city, COUNT(*) AS n FROM Customers c WHERE c.id <= 3 GROUP BY c.city HAVING COUNT(*) > 1" } });
      Assert.Equal(new[] { "Brno" }, Read(data, "Cities").Rows.Cast<DataRow>().Select(r => (string)r["city"]));
    }

    private string Rest(string method, string path, string body, string password, out HttpStatusCode status)
    {
      var request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + fProgram.Port + "/rest/" + path);
      request.Method = method;
      request.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("demo:" + password));
      if (body != null)
      {
        request.ContentType = "application/json";
        using (var writer = new StreamWriter(request.GetRequestStream()))
          writer.Write(body);
      }
      return BranoMex.Tests.Server.ServerTestHelpers.Answer(request, out status);
    }

    [Fact]
    public void ServesTablesOverRest()
    {
      HttpStatusCode status;
      Rest("GET", "Customers", null, "wrong", out status);
      Assert.Equal(HttpStatusCode.Unauthorized, status);
      Assert.Contains("\"Beta Works\"", Rest("GET", "Customers", null, "demo", out status));
      Assert.Equal(HttpStatusCode.OK, status);

      string name = "Rest " + Guid.NewGuid().ToString("N").Substring(0, 8);
      string inserted = Rest("POST", "Customers", "{\"name\":\"" + name + "\",\"city\":\"Jihlava\"}", "demo", out status);
      Assert.Equal(HttpStatusCode.OK, status);
      string id = System.Text.RegularExpressions.Regex.Match(inserted, "\"id\":\"?(\\d+)").Groups[1].Value;
      Rest("PUT", "Customers/" + id, "{\"name\":\"" + name + "\",\"city\":\"Trebic\"}", "demo", out status);
      Assert.Equal(HttpStatusCode.OK, status);
      Assert.Contains("\"name\":\"" + name + "\",\"city\":\"Trebic\"", Rest("GET", "Customers/" + id, null, "demo", out status));
      Rest("DELETE", "Customers/" + id, null, "demo", out status);
      Assert.Equal(HttpStatusCode.OK, status);
      Assert.DoesNotContain(name, Rest("GET", "Customers", null, "demo", out status));
    }

    [Fact]
    public void InsertsTheRowsOfAJsonArrayPostedOverRest()
    {
      HttpStatusCode status;
      string name = "Rest " + Guid.NewGuid().ToString("N").Substring(0, 8);
      string inserted = Rest("POST", "Customers", "[{\"name\":\"" + name + " 1\",\"city\":\"Jihlava\"},{\"name\":\"" + name + " 2\",\"city\":\"Trebic\"}]", "demo", out status);
      Assert.Equal(HttpStatusCode.OK, status);
      var ids = System.Text.RegularExpressions.Regex.Matches(inserted, "\"id\":\"?(\\d+)").Cast<System.Text.RegularExpressions.Match>().Select(m => m.Groups[1].Value).ToList();
      string all = Rest("GET", "Customers", null, "demo", out status);
      foreach (var id in ids)
        Rest("DELETE", "Customers/" + id, null, "demo", out status);
      Assert.Equal(2, ids.Count);
      Assert.Contains(name + " 1", all);
      Assert.Contains(name + " 2", all);
    }

    [Theory]
    [InlineData("PostgreSQL")]
    [InlineData("MariaDB")]
    public void GetsAndUpdatesThroughTheSimpleApi(string connection)
    {
      var client = fProgram.Login(connection);
      var service = new SimpleDataAbstractService_Proxy(client.Message, client.Channel, "SampleService");
      string name = "Simple " + Guid.NewGuid().ToString("N").Substring(0, 8);
      var result = service.SimpleUpdateData(new[] { new SimpleDelta { TableName = "Customers", Fields = new[] { "id", "name", "city" },
        Rows = new[] { new SimpleDeltaChange { Mode = SimpleDataMode.Insert, NewValues = new[] { "-1", name, "Kolin" } } } } });
      Assert.Null(result?.SelectMany(d => d.Rows).FirstOrDefault(r => !string.IsNullOrEmpty(r.Error))?.Error);

      var data = service.SimpleGetData(new[] { new SimpleRequestInfo { Table = "Customers", MaxRecords = -1, IncludeSchema = true } }).Single();
      int nameIndex = Array.FindIndex(data.FieldInfo, f => f.Name == "name");
      Assert.Contains(data.Data, row => row[nameIndex] == name);
    }

    [Fact]
    public void ServesItsRodlWhichValidatesAndGeneratesCompilingProxies()
    {
      HttpStatusCode status;
      var text = BranoMex.Tests.Server.ServerTestHelpers.Get("http://127.0.0.1:" + fProgram.Port + "/rodl", out status);
      Assert.True(status == HttpStatusCode.OK, text);
      var library = new RodlLibrary();
      library.LoadFromString(text);
      var errors = new List<ValidationError>();
      library.Validate(errors, false);
      Assert.Empty(errors.Select(e => e.ToString()));
      var service = ((RodlService)library.Services.FindEntity("SampleService")).DefaultInterface;
      foreach (var operation in new[] { "GetSchema", "GetData", "UpdateData", "ExecuteCommand", "SimpleGetData" })
        Assert.NotNull(service.FindOperation(operation, true));
      var login = ((RodlService)library.Services.FindEntity("SampleLoginService")).DefaultInterface;
      foreach (var operation in new[] { "LoginEx", "Logout", "Login", "GetConnectionNames" })
        Assert.NotNull(login.FindOperation(operation, true));

      var provider = new CSharpCodeProvider();
      var code = CodeGen.WriteToString(new CodeGen_Intf().GenerateCompileUnit(library, "Sample.Client", true, false), provider);
      var options = new CompilerParameters(new[] { "System.dll", "System.Xml.dll", typeof(BranoMex.SDK.IMessage).Assembly.Location }) { OutputAssembly = Path.GetTempFileName() + ".dll" };
      var results = provider.CompileAssemblyFromSource(options, code);
      Assert.Empty(results.Errors.Cast<CompilerError>().Where(e => !e.IsWarning).Select(e => e.ToString()));
    }
  }
}
