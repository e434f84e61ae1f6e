/*
 * Represents a one-argument function call in a where-expression tree and converts it to SQL text,
 * XML or JSON. The function is stored as a FunctionKind value and the argument as an optional
 * nested WhereExpression. Each serializer handles the kind itself and passes the argument to that
 * expression's method of the same name. When the argument is null, SQL output gives empty
 * parentheses, the writers leave it out, and the traversal and mapping methods skip it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using BranoMex.DataAbstract.Schema;

#nullable disable
namespace BranoMex.DataAbstract.Expressions
{
  public class FunctionCallExpression : WhereExpression
  {
    /// <summary>
    /// Optional argument; every method below checks it for null before using it.
    /// </summary>
    private WhereExpression fExpression;
    private FunctionKind fFunctionKind;

    public FunctionCallExpression()
    {
    }

    public FunctionCallExpression(WhereExpression expression, FunctionKind functionKind)
    {
      this.fExpression = expression;
      this.fFunctionKind = functionKind;
    }

    public WhereExpression Expression
    {
      get => this.fExpression;
      set => this.fExpression = value;
    }

    public FunctionKind FunctionKind
    {
      get => this.fFunctionKind;
      set => this.fFunctionKind = value;
    }

    public override WhereKind Kind => WhereKind.FunctionCall;

    public override void ToSQLString(StringBuilder destination)
    {
      // The SQL name is the enum member name lowercased with the invariant culture, so Trim over a
      // field x renders as trim(x), and a null argument renders as trim().
      destination.Append(this.fFunctionKind.ToString().ToLower(System.Globalization.CultureInfo.InvariantCulture));
      destination.Append("(");
      if (this.fExpression != null)
        this.fExpression.ToSQLString(destination);
      destination.Append(")");
    }

    public override void ReadFromXml(XmlNode node)
    {
      // When the kind attribute is absent, the current fFunctionKind is kept. Enum.Parse ignores
      // case here and throws on a name that is not a FunctionKind member.
      XmlAttribute attribute = node.Attributes[DYN_WHERE_KIND];
      if (attribute != null)
        this.fFunctionKind = (FunctionKind) Enum.Parse(typeof (FunctionKind), attribute.Value, true);
      // Only the first child element is read as the argument, matching WriteToXml, which appends
      // at most one child element.
      this.fExpression = WhereExpression.ParseExpression(node.SelectSingleNode("*"));
    }

    public override void WriteToXml(XmlNode node)
    {
      // The function element is appended to node first, then given the kind attribute and the
      // argument as its child, which is the layout ReadFromXml reads back.
      XmlElement element = node.OwnerDocument.CreateElement(DYN_WHERE_FUNCTION);
      node.AppendChild(element);
      XmlAttribute attribute = element.OwnerDocument.CreateAttribute(DYN_WHERE_KIND);
      attribute.Value = this.fFunctionKind.ToString();
      element.Attributes.Append(attribute);
      if (this.fExpression == null)
        return;
      this.fExpression.WriteToXml(element);
    }

    public override void ReadFromJson(BranoMex.SDK.Json.JsonObject node)
    {
      BranoMex.SDK.Json.JsonBaseObject json = node.FindTextItem(DYN_WHERE_KIND);
      // Unlike ReadFromXml, a missing or non-string kind item resets the kind to Trim instead of
      // keeping the previous value.
      if (json != null && json.Type == BranoMex.SDK.Json.JsonObjectType.String)
        this.fFunctionKind = (FunctionKind) Enum.Parse(typeof (FunctionKind), ((BranoMex.SDK.Json.JsonString) json).Value, true);
      else
        this.fFunctionKind = FunctionKind.Trim;
      this.fExpression = WhereExpression.ParseExpression(node.FindTextItem(DYN_WHERE_EXPRESSION));
    }

    public override void WriteToJson(BranoMex.SDK.Json.JsonObject node)
    {
      // Base fields are written first, then the type tag marking a function call, the kind name,
      // and the argument under the expression key.
      base.WriteToJson(node);
      node.AddTextItem(DYN_WHERE_TYPE, new BranoMex.SDK.Json.JsonString(DYN_WHERE_FUNCTION));
      node.AddTextItem(DYN_WHERE_KIND, new BranoMex.SDK.Json.JsonString(this.fFunctionKind.ToString()));
      WhereExpression.WriteExpression(node, DYN_WHERE_EXPRESSION, this.fExpression);
    }

    public override void ExtractAllParams(SchemaParameterCollection parameters)
    {
      if (this.fExpression == null)
        return;
      this.fExpression.ExtractAllParams(parameters);
    }

    public override void ExtractAllFieldNames(List<string> fieldNames)
    {
      if (this.fExpression == null)
        return;
      this.fExpression.ExtractAllFieldNames(fieldNames);
    }

    public override void ExtractAllConstantExpression(List<ConstantExpression> expressions)
    {
      if (this.fExpression == null)
        return;
      this.fExpression.ExtractAllConstantExpression(expressions);
    }

    public override void ApplyFieldMapping(SchemaColumnMappingCollection columnMappings)
    {
      if (this.fExpression == null)
        return;
      this.fExpression.ApplyFieldMapping(columnMappings);
    }

    public override void ApplyTableMapping(string schemaTable, string databaseTable)
    {
      if (this.fExpression == null)
        return;
      this.fExpression.ApplyTableMapping(schemaTable, databaseTable);
    }

    public override void ApplyTableNameOrAlias(string name)
    {
      if (this.fExpression == null)
        return;
      this.fExpression.ApplyTableNameOrAlias(name);
    }

    public override WhereExpression ApplySourceTableNumber(int number)
    {
      // The argument is replaced by whatever its own call returns, because that call may hand back
      // a different expression; this node itself is returned.
      this.fExpression = this.fExpression?.ApplySourceTableNumber(number);
      return this;
    }
  }
}
