/*
 * Represents a prefix operator, Not or Minus, applied to one nested where-expression, and converts
 * it to SQL text, XML or JSON. The operator is stored as a UnaryOperator value and the operand as
 * an optional child. The readers and writers handle the operator themselves and pass the operand
 * to its own methods, while the traversal and mapping methods skip a null operand.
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
  public class UnaryExpression : WhereExpression
  {
    private WhereExpression fExpression;
    private UnaryOperator fUnaryOperator;

    public UnaryExpression()
    {
    }

    public UnaryExpression(WhereExpression expression, UnaryOperator @operator)
    {
      this.fExpression = expression;
      this.fUnaryOperator = @operator;
    }

    public WhereExpression Expression
    {
      get => this.fExpression;
      set => this.fExpression = value;
    }

    public UnaryOperator Operator
    {
      get => this.fUnaryOperator;
      set => this.fUnaryOperator = value;
    }

    public override WhereKind Kind => WhereKind.Unary;

    public override void ToSQLString(StringBuilder destination)
    {
      // Not emits " not " followed by the operand with no parentheses, while Minus wraps the
      // operand, so Minus over x renders as " - (x)". Any other operator value appends nothing,
      // and a null operand under Not leaves just " not ".
      switch (this.fUnaryOperator)
      {
        case UnaryOperator.Not:
          destination.Append(" not ");
          if (this.fExpression == null)
            break;
          this.fExpression.ToSQLString(destination);
          break;
        case UnaryOperator.Minus:
          destination.Append(" - (");
          if (this.fExpression != null)
            this.fExpression.ToSQLString(destination);
          destination.Append(')');
          break;
      }
    }

    public override void ReadFromXml(XmlNode node)
    {
      // A missing operator attribute keeps the current operator, and Enum.Parse ignores case but
      // throws on an unknown name. Only the first element child is read as the operand, matching
      // WriteToXml.
      XmlAttribute attribute = node.Attributes[DYN_WHERE_OPERATOR];
      if (attribute != null)
        this.fUnaryOperator = (UnaryOperator) Enum.Parse(typeof (UnaryOperator), attribute.Value, true);
      this.fExpression = WhereExpression.ParseExpression(node.SelectSingleNode("*"));
    }

    public override void WriteToXml(XmlNode node)
    {
      // The operator attribute and the operand child both go on the new element, giving the layout
      // that ReadFromXml reads back.
      XmlElement element = node.OwnerDocument.CreateElement(DYN_WHERE_UNARYOPERATION);
      node.AppendChild(element);
      XmlAttribute attribute = element.OwnerDocument.CreateAttribute(DYN_WHERE_OPERATOR);
      attribute.Value = this.fUnaryOperator.ToString();
      element.Attributes.Append(attribute);
      if (this.fExpression == null)
        return;
      this.fExpression.WriteToXml(element);
    }

    public override void ReadFromJson(BranoMex.SDK.Json.JsonObject node)
    {
      BranoMex.SDK.Json.JsonBaseObject json = node.FindTextItem(DYN_WHERE_OPERATOR);
      // A missing or non-string operator item resets the operator to Not, whereas ReadFromXml
      // keeps the prior value.
      if (json != null && json.Type == BranoMex.SDK.Json.JsonObjectType.String)
        this.fUnaryOperator = (UnaryOperator) Enum.Parse(typeof (UnaryOperator), ((BranoMex.SDK.Json.JsonString) json).Value, true);
      else
        this.fUnaryOperator = UnaryOperator.Not;
      this.fExpression = WhereExpression.ParseExpression(node.FindTextItem(DYN_WHERE_EXPRESSION));
    }

    public override void WriteToJson(BranoMex.SDK.Json.JsonObject node)
    {
      // Base fields come first, then the type tag marking a unary operation, the operator name,
      // and the operand under the expression key.
      base.WriteToJson(node);
      node.AddTextItem(DYN_WHERE_TYPE, new BranoMex.SDK.Json.JsonString(DYN_WHERE_UNARYOPERATION));
      node.AddTextItem(DYN_WHERE_OPERATOR, new BranoMex.SDK.Json.JsonString(this.fUnaryOperator.ToString()));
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
      // The operand is replaced by its own result, because ApplySourceTableNumber may return a
      // different expression; this node itself is returned.
      this.fExpression = this.fExpression?.ApplySourceTableNumber(number);
      return this;
    }
  }
}
