using System;
using System.IO;
using System.Xml;
using BranoMex.DataAbstract.Expressions;
using BranoMex.DataAbstract.Schema;
using Xunit;

namespace BranoMex.Tests.DataAbstract
{
  public class WhereExpressionTests
  {
    static WhereExpression BuildFilter()
    {
      var byId = new BinaryExpression(new FieldExpression("Id"), new ParameterExpression("MinId", DataType.Integer, 0), BinaryOperator.Greater);
      var byName = new BinaryExpression(new FunctionCallExpression(new FieldExpression("Name"), FunctionKind.UpperCase),
        new ConstantExpression("A%", DataType.String), BinaryOperator.Like);
      var inRange = new BetweenExpression(new FieldExpression("Price"), new ConstantExpression(1.5, DataType.Double), new ConstantExpression(10, DataType.Integer));
      var notIn = new UnaryExpression(new BinaryExpression(new FieldExpression("Id"), new ListExpression(1, 2, 3), BinaryOperator.In), UnaryOperator.Not);
      var macro = new BinaryExpression(new FieldExpression("Created"), new MacroExpression("Date", new WhereExpression[] { new ConstantExpression(2, DataType.Integer) }), BinaryOperator.LessOrEqual);
      var nullName = new BinaryExpression(new FieldExpression("Name"), new NullExpression(), BinaryOperator.NotEqual);
      var thisYear = new BinaryExpression(new DateTimePartExpression(new FieldExpression("Orders", "Created"), DateTimePart.Year),
        new DateTimePartExpression(new DateTimeNowExpression(), DateTimePart.Year), BinaryOperator.Equal);
      var beforeToday = new BinaryExpression(new FieldExpression("Created"), new DateTimeTodayExpression(), BinaryOperator.Less);
      return WhereExpression.Combine(WhereExpression.Combine(byId, byName), WhereExpression.Combine(
        WhereExpression.Combine(inRange, notIn, BinaryOperator.Or), WhereExpression.Combine(WhereExpression.Combine(macro, nullName),
        WhereExpression.Combine(thisYear, beforeToday))));
    }

    [Fact]
    public void FilterTravelsAsXmlJsonAndSqlText()
    {
      var filter = BuildFilter();
      string sql = filter.ToSQLString();
      Assert.Contains("(Price between 1.5 and 10)", sql);
      Assert.Contains("Date(2)", sql);
      Assert.Contains("Name is not null", sql);
      Assert.Contains(" > :MinId", sql);

      string xml = filter.ToXmlString();
      var fromXml = WhereExpression.FromXmlString(xml);
      Assert.Equal(xml, fromXml.ToXmlString());
      Assert.Equal(sql, fromXml.ToSQLString());

      string json = filter.ToJsonString();
      var fromJson = WhereExpression.FromJsonString(json);
      Assert.Equal(json, fromJson.ToJsonString());
      Assert.Equal(sql, fromJson.ToSQLString());
      Assert.Equal(sql, WhereExpression.FromString(json).ToSQLString());

      var parameters = new SchemaParameterCollection();
      fromJson.ExtractAllParams(parameters);
      Assert.Equal(DataType.Integer, parameters["MinId"].DataType);
    }

    [Fact]
    public void IndentedXmlFilterIsRead()
    {
      var filter = BuildFilter();
      var doc = new XmlDocument();
      doc.LoadXml(filter.ToXmlString());
      var indented = new StringWriter();
      using (var writer = XmlWriter.Create(indented, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true }))
        doc.Save(writer);
      Assert.Contains("\n", indented.ToString());
      Assert.Equal(filter.ToSQLString(), WhereExpression.FromXmlString(indented.ToString()).ToSQLString());
    }

    [Fact]
    public void BrokenOrInvalidFiltersReportTheirErrors()
    {
      Assert.Throws<DAWhereParseXmlException>(() => WhereExpression.FromXmlString("<query><where><nosuchnode/></where></query>"));
      Assert.Throws<DAWhereParseXmlException>(() => WhereExpression.FromXmlString("<query><where>"));
      Assert.Throws<DAWhereParseJsonException>(() => WhereExpression.FromJsonString("{\"type\":\"something.else\"}"));

      var filter = new UnaryExpression(new FieldExpression("Secret"), UnaryOperator.Not);
      string errors;
      Assert.Equal(2, WhereValidator.ValidateExpression(filter, new[] { "Id", "Name" }, out errors));
      Assert.Contains("Field \"Secret\" is not found in the table.", errors);
      Assert.True(BuildFilter().Validate());
    }
  }
}
