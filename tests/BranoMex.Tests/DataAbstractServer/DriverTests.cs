using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Xml;
using BranoMex.DataAbstract.Server;
using Xunit;

namespace BranoMex.Tests.DataAbstractServer
{
  /// <summary>
  /// The shipped driver configuration (DataAbstract.daConfig), Data Abstract connection strings and
  /// the ADO.NET drivers they name, on the sample database; and the SQL macros of each database.
  /// </summary>
  [Collection("Data Abstract program")]
  public class DriverTests
  {
    [Theory]
    [InlineData("NPGSQL.NET", "PostgreSQL", "Npgsql.NpgsqlFactory")]
    [InlineData("MYSQL.NET", "MySql", "MySqlConnector.MySqlConnectorFactory")]
    public void ConnectionStringReachesTheDatabaseThroughItsDriver(string driver, string profile, string factory)
    {
      Configuration.LoadFromResource();
      string driverName;
      DataProviderInfo provider;
      DatabaseProfile databaseProfile;
      IDictionary<string, string> parameters;
      int timeout = 30;
      Assert.True(ConnectionStringParser.Parse(driver + "?Server=127.0.0.1;Database=bmsample;UserID=bmsample;Password=bmsample;CommandTimeout=12",
        out driverName, out provider, out databaseProfile, out parameters, ref timeout));
      Assert.Equal(profile, databaseProfile.Name);
      Assert.Equal(12, timeout);
      string providerString = ConnectionStringParser.BuildProviderConnectionString(provider, parameters);
      Assert.Equal("Server=127.0.0.1;Database=bmsample;User ID=bmsample;Password=bmsample;", providerString);

      DbProviderFactory dbFactory = provider.GetFactory();
      Assert.Equal(factory, dbFactory.GetType().FullName);
      using (DbConnection connection = dbFactory.CreateConnection())
      {
        connection.ConnectionString = providerString;
        connection.Open();
        using (DbCommand command = connection.CreateCommand())
        {
          command.CommandText = "SELECT name FROM customers WHERE id = 2";
          Assert.Equal("Beta Works", command.ExecuteScalar());
        }
      }
    }

    [Fact]
    public void UnknownDriverIsRefused()
    {
      Configuration.LoadFromResource();
      string driverName;
      DataProviderInfo provider;
      DatabaseProfile profile;
      IDictionary<string, string> parameters;
      int timeout = 30;
      Assert.ThrowsAny<Exception>(() => ConnectionStringParser.Parse("NODB.NET?Server=x", out driverName, out provider, out profile, out parameters, ref timeout));
      Assert.Throws<ArgumentException>(() => ConnectionStringParser.Parse("Server=x", out driverName, out provider, out profile, out parameters, ref timeout));
    }

    [Theory]
    [InlineData("NPGSQL.NET")]
    [InlineData("MYSQL.NET")]
    public void MacroTakesAColumnADateLiteralAMacroCallOrAVariableAsItsArgument(string driver)
    {
      Configuration.LoadFromResource();
      string driverName;
      DataProviderInfo provider;
      DatabaseProfile databaseProfile;
      IDictionary<string, string> parameters;
      int timeout = 30;
      ConnectionStringParser.Parse(driver + "?Server=127.0.0.1;Database=bmsample;UserID=bmsample;Password=bmsample",
        out driverName, out provider, out databaseProfile, out parameters, ref timeout);
      var macroProcessor = databaseProfile.MacroProcessor;
      macroProcessor.AddVariable("column").Value = "name";
      using (DbConnection connection = provider.GetFactory().CreateConnection())
      {
        connection.ConnectionString = ConnectionStringParser.BuildProviderConnectionString(provider, parameters);
        connection.Open();
        using (DbCommand command = connection.CreateCommand())
        {
          command.CommandText = macroProcessor.Eval("SELECT {AddTime(created, 1, DAY)}, {AddTime('2020-01-01', 1, DAY)}, created, " +
            "{UpperCase(Trim(name))}, {UpperCase(column)}, {DatePart(Date, YEAR)}, UPPER(name) FROM customers WHERE id = 2");
          using (DbDataReader reader = command.ExecuteReader())
          {
            Assert.True(reader.Read());
            Assert.Equal(Convert.ToDateTime(reader.GetValue(2)).AddDays(1).Date, Convert.ToDateTime(reader.GetValue(0)).Date);
            Assert.Equal(new DateTime(2020, 1, 2), Convert.ToDateTime(reader.GetValue(1)));
            Assert.Equal(reader.GetString(6), reader.GetString(3));
            Assert.Equal(reader.GetString(6), reader.GetString(4));
            Assert.Equal(DateTime.Today.Year, Convert.ToInt32(reader.GetValue(5)));
          }
        }
      }
    }

    [Theory]
    [InlineData("PostgreSQL", "SELECT UPPER(NAME), current_timestamp, EXTRACT(year FROM D) FROM t WHERE char_length(NAME) > 3 AND c = 'it\\'s'")]
    [InlineData("MySql", "SELECT UPPER(NAME), CURRENT_TIMESTAMP(6), YEAR(D) FROM t WHERE LENGTH(NAME) > 3 AND c = 'it\\'s'")]
    [InlineData("MSSQL", "SELECT upper(NAME), GetDate(), DATEPART(YEAR, D) FROM t WHERE len(NAME) > 3 AND c = 'it\\'s'")]
    [InlineData("Oracle", "SELECT UPPER(NAME), SYSDATE, EXTRACT(YEAR FROM D) FROM t WHERE LENGTH(NAME) > 3 AND c = 'it\\'s'")]
    [InlineData("Firebird", "SELECT UPPER(NAME), TIMESTAMP 'NOW', EXTRACT(YEAR FROM D) FROM t WHERE CHAR_LENGTH(NAME) > 3 AND c = 'it\\'s'")]
    [InlineData("SQLite", "SELECT UPPER(NAME), DATETIME('now'), CAST(strftime('%Y', D) AS INTEGER) FROM t WHERE LENGTH(NAME) > 3 AND c = 'it\\'s'")]
    public void ProfileMacroProcessorWritesItsDialect(string profileName, string expected)
    {
      var xml = new XmlDocument();
      xml.LoadXml("<" + profileName + " />");
      var profile = new DatabaseProfile(xml.DocumentElement, null);
      Assert.Equal(expected, profile.MacroProcessor.Eval("SELECT {UpperCase(name)}, {DateTime()}, {DatePart(d, year)} FROM t WHERE {Length(name)} > 3 AND c = {'it''s'}"));
    }
  }
}
