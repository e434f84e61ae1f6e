using System;
using System.IO;
using System.Text.RegularExpressions;
using BranoMex.DataAbstract;
using BranoMex.DataAbstract.Schema;
using BranoMex.DataAbstract.Server;
using BranoMex.DataAbstract.Server.DASQL;
using BranoMex.DataAbstract.Server.SqlQueryGenerator;
using Xunit;

namespace BranoMex.Tests.DataAbstractServer
{
  /// <summary>
  /// The SQL the server would send to the databases that do not run here, from the sample schema:
  /// a DA-SQL select through the validator and the dialect's query generator, the generated
  /// insert/update/delete of a table, and the dialect's macros.
  /// </summary>
  [Collection("Data Abstract program")]
  public class SqlGeneratorTests
  {
    internal static ServiceSchema SampleSchema()
    {
      var schema = new ServiceSchema();
      ((BranoMex.Common.Xml.IXmlSerializable)schema).LoadFromFile(Path.Combine(SampleProgram.RepositoryFolder(), "Server", "Sample.daSchema"));
      return schema;
    }

    /// <summary>The drivers and profiles of the shipped configuration plus those of the other databases.</summary>
    internal static void LoadConfiguration()
    {
      var xml = ConfigurationAccess.RetrieveConfiguration();
      var drivers = xml.GetElementsByTagName("KnownDrivers")[0];
      var profiles = xml.GetElementsByTagName("DatabaseProfiles")[0];
      foreach (var driver in new[] { "MSSQL.NET:MSSQL", "ORACLE.NET:Oracle", "FB.NET:Firebird", "SQLITE.NET:SQLite" })
      {
        var names = driver.Split(':');
        var element = xml.CreateElement(names[0]);
        element.InnerXml = "<CorePackageAssemblyName>none</CorePackageAssemblyName><ParameterHandling Type='ByName' SQLSymbol='@' NameSymbol='@'/><Profile>" + names[1] + "</Profile>";
        drivers.AppendChild(element);
        var profile = xml.CreateElement(names[1]);
        profile.SetAttribute("QuotingIdentifiers", "\"\"");
        profiles.AppendChild(profile);
      }
      Configuration.LoadFromXml(xml);
    }

    private static string Flat(string sql)
    {
      return Regex.Replace(sql, @"\s+", " ").Trim();
    }

    [Theory]
    [InlineData("MSSQL.NET", "SELECT TOP 3 \"c\".\"name\", \"o\".\"amount\" FROM \"customers\" \"c\" INNER JOIN \"orders\" \"o\" ON (\"o\".\"customer_id\" = \"c\".\"id\") WHERE (\"c\".\"city\" = 'Brno') ORDER BY \"o\".\"amount\" DESC",
      "SELECT upper(NAME), GetDate() FROM t WHERE len(NAME) > 3")]
    [InlineData("ORACLE.NET", "SELECT * FROM (SELECT \"c\".\"name\", \"o\".\"amount\" FROM \"customers\" \"c\" INNER JOIN \"orders\" \"o\" ON (\"o\".\"customer_id\" = \"c\".\"id\") WHERE (\"c\".\"city\" = 'Brno') ORDER BY \"o\".\"amount\" DESC) WHERE (ROWNUM <= 3)",
      "SELECT UPPER(NAME), SYSDATE FROM t WHERE LENGTH(NAME) > 3")]
    [InlineData("FB.NET", "SELECT FIRST 3 \"c\".\"name\", \"o\".\"amount\" FROM \"customers\" \"c\" INNER JOIN \"orders\" \"o\" ON (\"o\".\"customer_id\" = \"c\".\"id\") WHERE (\"c\".\"city\" = 'Brno') ORDER BY \"o\".\"amount\" DESC",
      "SELECT UPPER(NAME), TIMESTAMP 'NOW' FROM t WHERE CHAR_LENGTH(NAME) > 3")]
    [InlineData("SQLITE.NET", "SELECT \"c\".\"name\", \"o\".\"amount\" FROM \"customers\" \"c\" INNER JOIN \"orders\" \"o\" ON (\"o\".\"customer_id\" = \"c\".\"id\") WHERE (\"c\".\"city\" = 'Brno') ORDER BY \"o\".\"amount\" DESC LIMIT 3",
      "SELECT UPPER(NAME), DATETIME('now') FROM t WHERE LENGTH(NAME) > 3")]
    public void GeneratesTheDialectsSql(string driver, string select, string macros)
    {
      LoadConfiguration();
      var schema = SampleSchema();
      var connection = new BaseConnection("Other", driver + "?Server=nowhere;Database=sample");

      var query = (SelectQuery)SQLParser.Parse("SELECT TOP 3 c.name, o.amount FROM Customers c INNER JOIN Orders o ON o.customer_id = c.id WHERE c.city = 'Brno' ORDER BY o.amount DESC");
      new QueryValidator(schema, false, connection, null).Visit(query.Select);
      Assert.Equal(select, Flat(QueryGeneratorFactory.Create(connection.DatabaseProfile).GenerateSql(query.Select)));

      var table = schema.DataTables["Customers"];
      SchemaParameterCollection parameters;
      Assert.Equal("INSERT INTO \"customers\" ( \"id\", \"name\", \"city\") VALUES ( :id, :name, :city)",
        Flat(SqlGenerator.GenerateCommandSQL(connection, table, ChangeType.Insert, null, UpdateMode.WhereKeyOnly, null, out parameters)));
      Assert.Equal("UPDATE \"customers\" SET \"name\"=:name, \"city\"=:city WHERE (\"id\"=:OLD_id)",
        Flat(SqlGenerator.GenerateCommandSQL(connection, table, ChangeType.Update, null, UpdateMode.WhereKeyOnly, null, out parameters)));
      Assert.Equal(new[] { "OLD_id", "name", "city" }, System.Linq.Enumerable.Select(parameters, p => p.Name));
      Assert.Equal("DELETE FROM \"customers\" WHERE (\"id\"=:OLD_id)",
        Flat(SqlGenerator.GenerateCommandSQL(connection, table, ChangeType.Delete, null, UpdateMode.WhereKeyOnly, null, out parameters)));

      Assert.Equal(macros, connection.DatabaseProfile.MacroProcessor.Eval("SELECT {UpperCase(name)}, {DateTime()} FROM t WHERE {Length(name)} > 3"));
    }

    [Theory]
    [InlineData(typeof(PostgreSQLMacroProcessor), "(CREATED + ((N + 1)*7) * interval '1' day), (CREATED + interval '21' day)")]
    [InlineData(typeof(SQLiteMacroProcessor), "DATETIME(CREATED, ((N + 1)*7) || ' DAY'), DATETIME(CREATED, '21 DAY')")]
    [InlineData(typeof(ElevateDBMacroProcessor), "(CREATED+((N + 1)*7)*INTERVAL '1' DAY), (CREATED+INTERVAL '21' DAY)")]
    [InlineData(typeof(NexusDBMacroProcessor), "CREATED + ((N + 1)*7) * INTERVAL '1' DAY, CREATED + INTERVAL '21' DAY")]
    [InlineData(typeof(FirebirdMacroProcessor), "DATEADD((N + 1)*7 DAY TO CREATED), DATEADD(3*7 DAY TO CREATED)")]
    public void AddsWeeksToAColumnGivenAsAnExpressionOrANumber(Type processor, string sql)
    {
      Assert.Equal(sql, ((SqlMacroProcessor)Activator.CreateInstance(processor)).Eval("{AddTime(created, n + 1, WEEK)}, {AddTime(created, 3, WEEK)}"));
    }

    [Fact]
    public void KeepsTheTopOfAQueryAroundADerivedTableWithItsOwnTop()
    {
      LoadConfiguration();
      var connection = new BaseConnection("Other", "MSSQL.NET?Server=nowhere;Database=sample");
      var query = (SelectQuery)SQLParser.Parse("SELECT TOP 3 x.name FROM (SELECT TOP 5 c.name FROM Customers c) x");
      new QueryValidator(SampleSchema(), false, connection, null).Visit(query.Select);
      Assert.Equal("SELECT TOP 3 \"x\".\"name\" FROM (SELECT TOP 5 \"c\".\"name\" FROM \"customers\" \"c\") \"x\"",
        Flat(QueryGeneratorFactory.Create(connection.DatabaseProfile).GenerateSql(query.Select)));
    }

    [Fact]
    public void FindsAFieldOfADerivedTableBeforeANamedTable()
    {
      LoadConfiguration();
      var connection = new BaseConnection("Other", "NPGSQL.NET?Server=nowhere;Database=sample");
      var query = (SelectQuery)SQLParser.Parse("SELECT nm, amount FROM (SELECT c.name AS nm FROM Customers c) x, Orders");
      new QueryValidator(SampleSchema(), false, connection, null).Visit(query.Select);
    }
  }
}
