using System.Collections.Generic;
using System.Text;
using System.Xml;
using BranoMex.DataAbstract.Schema;

namespace BranoMex.DataAbstract.Expressions
{
  /// <summary>
  /// Tests whether an expression lies between a lower and an upper bound (both included).
  /// </summary>
  public class BetweenExpression : WhereExpression
  {
    private WhereExpression fExpression;
    private WhereExpression fLower;
    private WhereExpression fUpper;

    public BetweenExpression()
    {
    }

    public BetweenExpression(WhereExpression expression, WhereExpression lower, WhereExpression upper)
    {
      this.fExpression = expression;
      this.fLower = lower;
      this.fUpper = upper;
    }

    public WhereExpression Expression
    {
      get => this.fExpression;
      set => this.fExpression = value;
    }

    public WhereExpression Lower
    {
      get => this.fLower;
      set => this.fLower = value;
    }

    public WhereExpression Upper
    {
      get => this.fUpper;
      set => this.fUpper = value;
    }

    public override WhereKind Kind => WhereKind.Between;

    /// <summary>
    /// This renders "(x between a and b)", for example "(Age between 18 and 65)"; a null part adds
    /// no text.
    /// </summary>
    public override void ToSQLString(StringBuilder destination)
    {
      destination.Append('(');
      this.fExpression?.ToSQLString(destination);
      destination.Append(" between ");
      this.fLower?.ToSQLString(destination);
      destination.Append(" and ");
      this.fUpper?.ToSQLString(destination);
      destination.Append(')');
    }

    /// <summary>
    /// Expects the tested expression, the lower and the upper bound as child elements 0, 1 and 2,
    /// the order WriteToXml appends them in.
    /// </summary>
    public override void ReadFromXml(XmlNode node)
    {
      // The parts are read by position among the child elements. WriteToXml writes nothing for a
      // null part, so every part must be set for the positions to line up.
      this.fExpression = WhereExpression.ParseExpression(node.SelectNodes("*")[0]);
      this.fLower = WhereExpression.ParseExpression(node.SelectNodes("*")[1]);
      this.fUpper = WhereExpression.ParseExpression(node.SelectNodes("*")[2]);
    }

    public override void WriteToXml(XmlNode node)
    {
      XmlElement element = node.OwnerDocument.CreateElement(DYN_WHERE_BETWEEN);
      node.AppendChild(element);
      this.fExpression?.WriteToXml(element);
      this.fLower?.WriteToXml(element);
      this.fUpper?.WriteToXml(element);
    }

    public override void ReadFromJson(BranoMex.SDK.Json.JsonObject node)
    {
      // JSON parts are read by key, so their order does not matter.
      this.fExpression = WhereExpression.ParseExpression(node.FindTextItem(DYN_WHERE_EXPRESSION));
      this.fLower = WhereExpression.ParseExpression(node.FindTextItem(DYN_WHERE_LOWER));
      this.fUpper = WhereExpression.ParseExpression(node.FindTextItem(DYN_WHERE_UPPER));
    }

    public override void WriteToJson(BranoMex.SDK.Json.JsonObject node)
    {
      // The base data is written first, then the type tag, then the three parts under their own
      // keys.
      base.WriteToJson(node);
      node.AddTextItem(DYN_WHERE_TYPE, new BranoMex.SDK.Json.JsonString(DYN_WHERE_BETWEEN));
      WhereExpression.WriteExpression(node, DYN_WHERE_EXPRESSION, this.fExpression);
      WhereExpression.WriteExpression(node, DYN_WHERE_LOWER, this.fLower);
      WhereExpression.WriteExpression(node, DYN_WHERE_UPPER, this.fUpper);
    }

    /// <summary>
    /// Parts are visited as expression, lower, upper, and the collected lists keep that order.
    /// </summary>
    public override void ExtractAllParams(SchemaParameterCollection parameters)
    {
      this.fExpression?.ExtractAllParams(parameters);
      this.fLower?.ExtractAllParams(parameters);
      this.fUpper?.ExtractAllParams(parameters);
    }

    public override void ExtractAllFieldNames(List<string> fieldNames)
    {
      this.fExpression?.ExtractAllFieldNames(fieldNames);
      this.fLower?.ExtractAllFieldNames(fieldNames);
      this.fUpper?.ExtractAllFieldNames(fieldNames);
    }

    public override void ExtractAllConstantExpression(List<ConstantExpression> expressions)
    {
      this.fExpression?.ExtractAllConstantExpression(expressions);
      this.fLower?.ExtractAllConstantExpression(expressions);
      this.fUpper?.ExtractAllConstantExpression(expressions);
    }

    public override void ApplyFieldMapping(SchemaColumnMappingCollection columnMappings)
    {
      this.fExpression?.ApplyFieldMapping(columnMappings);
      this.fLower?.ApplyFieldMapping(columnMappings);
      this.fUpper?.ApplyFieldMapping(columnMappings);
    }

    public override void ApplyTableMapping(string schemaTable, string databaseTable)
    {
      this.fExpression?.ApplyTableMapping(schemaTable, databaseTable);
      this.fLower?.ApplyTableMapping(schemaTable, databaseTable);
      this.fUpper?.ApplyTableMapping(schemaTable, databaseTable);
    }

    public override void ApplyTableNameOrAlias(string name)
    {
      this.fExpression?.ApplyTableNameOrAlias(name);
      this.fLower?.ApplyTableNameOrAlias(name);
      this.fUpper?.ApplyTableNameOrAlias(name);
    }

    /// <summary>
    /// Each part is replaced by the object its own call returns, which may be a new one; this node
    /// itself is returned.
    /// </summary>
    public override WhereExpression ApplySourceTableNumber(int number)
    {
      this.fExpression = this.fExpression?.ApplySourceTableNumber(number);
      this.fLower = this.fLower?.ApplySourceTableNumber(number);
      this.fUpper = this.fUpper?.ApplySourceTableNumber(number);
      return this;
    }
  }
}
