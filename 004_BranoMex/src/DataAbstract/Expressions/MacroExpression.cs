using System.Collections.Generic;
using System.Text;
using System.Xml;
using BranoMex.DataAbstract.Schema;

namespace BranoMex.DataAbstract.Expressions
{
  /// <summary>
  /// A call of a named server macro with argument expressions, rendered as "Name(arg, ...)"; the
  /// server expands it.
  /// </summary>
  public class MacroExpression : WhereExpression
  {
    private string fName;
    private readonly List<WhereExpression> fItems = new List<WhereExpression>();

    public MacroExpression()
    {
    }

    public MacroExpression(string name)
    {
      this.fName = name;
    }

    public MacroExpression(string name, WhereExpression[] items)
    {
      this.fName = name;
      // The array's elements are copied into this object's own list; a null array gives no
      // arguments.
      if (items != null)
        this.fItems.AddRange(items);
    }

    public string Name
    {
      get => this.fName;
      set => this.fName = value;
    }

    public WhereExpression this[int index]
    {
      get => this.fItems[index];
      set => this.fItems[index] = value;
    }

    public int Count => this.fItems.Count;

    public void Add(WhereExpression item) => this.fItems.Add(item);

    public override WhereKind Kind => WhereKind.Macro;

    /// <summary>
    /// Name "M" with items a and b renders "M(a, b)", and with no items "M()". A null item still
    /// gets its separator: "M(a, , b)".
    /// </summary>
    public override void ToSQLString(StringBuilder destination)
    {
      destination.Append(this.fName);
      destination.Append('(');
      for (int i = 0; i < this.fItems.Count; i++)
      {
        if (i > 0)
          destination.Append(", ");
        this.fItems[i]?.ToSQLString(destination);
      }
      destination.Append(')');
    }

    public override void ReadFromXml(XmlNode node)
    {
      // The list is cleared first, so reading replaces the arguments rather than appending. The
      // name is kept when the attribute is missing.
      this.fItems.Clear();
      XmlAttribute attribute = node.Attributes[DYN_WHERE_NAME];
      if (attribute != null)
        this.fName = attribute.Value;
      // Every child element is taken as an argument, in document order.
      foreach (XmlNode item in node.SelectNodes("*"))
        this.fItems.Add(WhereExpression.ParseExpression(item));
    }

    public override void WriteToXml(XmlNode node)
    {
      XmlElement element = node.OwnerDocument.CreateElement(DYN_WHERE_MACRO);
      node.AppendChild(element);
      XmlAttribute attribute = element.OwnerDocument.CreateAttribute(DYN_WHERE_NAME);
      attribute.Value = this.fName;
      element.Attributes.Append(attribute);
      // Null items write nothing, so the XML reads back with fewer arguments.
      foreach (WhereExpression item in this.fItems)
        item?.WriteToXml(element);
    }

    public override void ReadFromJson(BranoMex.SDK.Json.JsonObject node)
    {
      this.fItems.Clear();
      // The name is taken only from a JSON string; otherwise the previous name stays.
      BranoMex.SDK.Json.JsonBaseObject json = node.FindTextItem(DYN_WHERE_NAME);
      if (json != null && json.Type == BranoMex.SDK.Json.JsonObjectType.String)
        this.fName = ((BranoMex.SDK.Json.JsonString)json).Value;
      json = node.FindTextItem(DYN_WHERE_ITEMS);
      // A missing or non-array "items" entry leaves no arguments, since the list was already
      // cleared.
      if (json == null || json.Type != BranoMex.SDK.Json.JsonObjectType.Array)
        return;
      for (int i = 0; i < ((BranoMex.SDK.Json.JsonArray)json).Count; ++i)
        this.fItems.Add(WhereExpression.ParseExpression(((BranoMex.SDK.Json.JsonArray)json)[i]));
    }

    public override void WriteToJson(BranoMex.SDK.Json.JsonObject node)
    {
      base.WriteToJson(node);
      node.AddTextItem(DYN_WHERE_TYPE, new BranoMex.SDK.Json.JsonString(DYN_WHERE_MACRO));
      node.AddTextItem(DYN_WHERE_NAME, new BranoMex.SDK.Json.JsonString(this.fName));
      BranoMex.SDK.Json.JsonArray items = new BranoMex.SDK.Json.JsonArray();
      // The array is added before it is filled, and is filled in place; with no items an empty
      // array is written.
      node.AddTextItem(DYN_WHERE_ITEMS, items);
      foreach (WhereExpression item in this.fItems)
        if (item != null)
        {
          BranoMex.SDK.Json.JsonObject itemJson = new BranoMex.SDK.Json.JsonObject();
          item.WriteToJson(itemJson);
          items.Add(itemJson);
        }
    }

    public override void ExtractAllParams(SchemaParameterCollection parameters)
    {
      foreach (WhereExpression item in this.fItems)
        item?.ExtractAllParams(parameters);
    }

    public override void ExtractAllFieldNames(List<string> fieldNames)
    {
      foreach (WhereExpression item in this.fItems)
        item?.ExtractAllFieldNames(fieldNames);
    }

    public override void ExtractAllConstantExpression(List<ConstantExpression> expressions)
    {
      foreach (WhereExpression item in this.fItems)
        item?.ExtractAllConstantExpression(expressions);
    }

    public override void ApplyFieldMapping(SchemaColumnMappingCollection columnMappings)
    {
      foreach (WhereExpression item in this.fItems)
        item?.ApplyFieldMapping(columnMappings);
    }

    public override void ApplyTableMapping(string schemaTable, string databaseTable)
    {
      foreach (WhereExpression item in this.fItems)
        item?.ApplyTableMapping(schemaTable, databaseTable);
    }

    public override void ApplyTableNameOrAlias(string name)
    {
      foreach (WhereExpression item in this.fItems)
        item?.ApplyTableNameOrAlias(name);
    }

    public override WhereExpression ApplySourceTableNumber(int number)
    {
      // Each item is replaced in place by the object its call returns.
      for (int i = 0; i < this.fItems.Count; i++)
        this.fItems[i] = this.fItems[i]?.ApplySourceTableNumber(number);
      return this;
    }
  }
}
