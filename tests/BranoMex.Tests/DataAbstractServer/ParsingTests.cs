using System;
using System.Collections.Generic;
using System.Linq;
using BranoMex.DataAbstract;
using BranoMex.DataAbstract.Expressions;
using BranoMex.DataAbstract.Server;
using SQLParser = BranoMex.DataAbstract.Server.DASQL.SQLParser;
using SelectQuery = BranoMex.DataAbstract.Server.DASQL.SelectQuery;
using Xunit;

namespace BranoMex.Tests.DataAbstractServer
{
  /// <summary>
  /// The texts clients send the server: login strings, where clauses written as text (the simple
  /// API and REST) and DA-SQL.
  /// </summary>
  public class ParsingTests
  {
    [Fact]
    public void LoginStringTakesEachSpellingOfItsKeys()
    {
      var login = new LoginStringParser("UserID=demo;Pwd=secret;Connection Name=MariaDB;Other=1");
      Assert.Equal("demo", login.Username);
      Assert.Equal("secret", login.Password);
      Assert.Equal("MariaDB", login.Connection);
      Assert.Equal(new[] { "Connection Name", "Other" }, login.GetValues(true).Keys);
    }

    [Fact]
    public void WhereTextBecomesAnExpressionTree()
    {
      var where = (BinaryExpression)WhereParser.Parse("(id = '2') AND (city <> 'Brno')");
      Assert.Equal(BinaryOperator.And, where.Operator);
      var key = (BinaryExpression)where.Left;
      Assert.Equal("id", ((FieldExpression)key.Left).FieldName);
      Assert.Equal("2", ((ConstantExpression)key.Right).Value);
      Assert.Equal(BinaryOperator.NotEqual, ((BinaryExpression)where.Right).Operator);
    }

    [Fact]
    public void DASqlIsParsedAndWrittenBackOrRefusedWithItsPosition()
    {
      var query = (SelectQuery)SQLParser.Parse("SELECT c.name FROM Customers c WHERE c.city = 'Brno' ORDER BY c.name");
      Assert.Contains("ORDER BY", query.ToString());
      var error = Assert.Throws<SqlParserException>(() => SQLParser.Parse("SELECT name\nFROM WHERE x = 1"));
      Assert.Equal(2, error.Row);
      Assert.Equal(6, error.Column);
    }

    [Fact]
    public void DASqlKeepsIntersectApartFromUnion()
    {
      Assert.Contains(" INTERSECT ", SQLParser.Parse("SELECT city FROM Customers WHERE id = 1 INTERSECT SELECT city FROM Customers WHERE id = 3").ToString());
    }

    [Fact]
    public void DASqlWritesGroupByBeforeHaving()
    {
      Assert.Contains("GROUP BY city HAVING", SQLParser.Parse("SELECT city, COUNT(*) FROM Customers GROUP BY city HAVING COUNT(*) > 1").ToString());
    }

    [Fact]
    public void DASqlParametersAreFoundInsideEveryExpression()
    {
      var query = (SelectQuery)SQLParser.Parse("SELECT UPPER(:a), CASE WHEN id = :b THEN 1 END FROM Customers WHERE id BETWEEN :c AND :d AND NOT city IN (:e, :f)");
      var extract = typeof(SQLParser).Assembly.GetType("BranoMex.DataAbstract.Server.DASQL.ParameterExtractor").GetMethod("ExtractParams");
      var found = ((IEnumerable<BranoMex.DataAbstract.Server.DASQL.ParameterExpression>)extract.Invoke(null, new object[] { query.Select })).Select(p => p.Identifier);
      Assert.Equal(new[] { "a", "b", "c", "d", "e", "f" }, found);
    }

    [Fact]
    public void DASqlReadsHexLiterals()
    {
      Assert.Contains("= 31", SQLParser.Parse("SELECT name FROM Customers WHERE id = X'1F'").ToString());
    }

    [Fact]
    public void DASqlReadsBitLiterals()
    {
      Assert.Contains("= 5", SQLParser.Parse("SELECT name FROM Customers WHERE id = B'101'").ToString());
    }

    [Fact]
    public void DASqlWritesALongStringLiteralUnchanged()
    {
      var text = "A city name long enough to push the written query past its wrap column";
      Assert.Contains("'" + text + "'", SQLParser.Parse("SELECT name FROM Customers WHERE city = '" + text + "'").ToString());
    }

    [Fact]
    public void SqlParametersSkipADoubledSymbol()
    {
      var names = new SqlParametersParser().GetParameterNames("SELECT amount::int FROM orders WHERE id = :id", ':', new char[0], '\'', true, true);
      Assert.Equal(new[] { "id" }, names);
    }
  }
}
