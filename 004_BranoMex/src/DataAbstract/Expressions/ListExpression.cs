/*
 * Holds an ordered list of where-expressions. In SQL it renders as a bracketed, comma-separated
 * list, in XML as a list element with one child per item, and in JSON as an items array.
 * Constructors either take expressions directly or wrap each plain value in a ConstantExpression.
 * Both readers clear the list before filling it, and the traversal and mapping methods visit the
 * items in index order, passing each call on to the item.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using BranoMex.SDK.Json;
using BranoMex.DataAbstract.Schema;

#nullable disable
namespace BranoMex.DataAbstract.Expressions
{
  public class ListExpression : WhereExpression
  {
    private readonly List<WhereExpression> fItems = new List<WhereExpression>();

    public ListExpression()
    {
    }

    public ListExpression(params WhereExpression[] items) => this.fItems.AddRange(items);

    /// <summary>
    /// When every argument is a WhereExpression, the previous overload is chosen. Otherwise every
    /// argument, even an expression among mixed values, is wrapped as a constant, so new
    /// ListExpression(1, 2) holds two ConstantExpression items.
    /// </summary>
    public ListExpression(params object[] items)
    {
      this.fItems = new List<WhereExpression>();
      foreach (object obj in items)
        this.fItems.Add(new ConstantExpression(obj));
    }

    public ListExpression(IEnumerable<object> items)
    {
      if (items == null)
        return;
      // The enumerator is walked by hand and disposed in the finally block, even if a
      // ConstantExpression constructor throws. A null sequence leaves the list empty, while null
      // elements become constants.
      IEnumerator<object> enumerator = items.GetEnumerator();
      if (enumerator == null)
        return;
      try
      {
        while (enumerator.MoveNext())
        {
          object current = enumerator.Current;
          this.fItems.Add(new ConstantExpression(current));
        }
      }
      finally
      {
        enumerator.Dispose();
      }
    }

    public WhereExpression this[int index]
    {
      get => this.fItems[index];
      set => this.fItems[index] = value;
    }

    public int Count => this.fItems.Count;

    public override WhereKind Kind => WhereKind.List;

    public void Clear() => this.fItems.Clear();

    public override void ToSQLString(StringBuilder destination)
    {
      // A null item adds no text but still gets its separator, so the items a, null, b render as
      // [a, , b].
      destination.Append('[');
      for (int index = 0; index < this.Count; ++index)
      {
        if (index > 0)
          destination.Append(", ");
        this[index]?.ToSQLString(destination);
      }
      destination.Append(']');
    }

    public void Add(WhereExpression item) => this.fItems.Add(item);

    public void RemoveAt(int index) => this.fItems.RemoveAt(index);

    public void Remove(WhereExpression item) => this.fItems.Remove(item);

    public void Insert(int index, WhereExpression item) => this.fItems.Insert(index, item);

    public override void ReadFromXml(XmlNode node)
    {
      this.Clear();
      if (!node.HasChildNodes)
        return;
      // SelectNodes("*") returns element children only, so text or comment nodes inside the list
      // element are ignored.
      foreach (XmlNode item in node.SelectNodes("*"))
        this.fItems.Add(WhereExpression.ParseExpression(item));
    }

    public override void WriteToXml(XmlNode node)
    {
      XmlElement element = node.OwnerDocument.CreateElement(DYN_WHERE_LIST);
      node.AppendChild(element);
      for (int index = 0; index < this.Count; ++index)
      {
        // Null items are skipped, so a list that is written and read back loses them, and the
        // later items move to lower indexes.
        if (this[index] != null)
          this[index].WriteToXml(element);
      }
    }

    public override void ReadFromJson(BranoMex.SDK.Json.JsonObject node)
    {
      this.Clear();
      BranoMex.SDK.Json.JsonBaseObject json = node.FindTextItem(DYN_WHERE_ITEMS);
      // A missing or non-array items entry leaves the list empty after the Clear above.
      if (json == null || json.Type != BranoMex.SDK.Json.JsonObjectType.Array)
        return;
      for (int index = 0; index < ((BranoMex.SDK.Json.JsonArray) json).Count; ++index)
        this.fItems.Add(WhereExpression.ParseExpression(((BranoMex.SDK.Json.JsonArray) json)[index]));
    }

    public override void WriteToJson(BranoMex.SDK.Json.JsonObject node)
    {
      base.WriteToJson(node);
      node.AddTextItem(DYN_WHERE_TYPE, new BranoMex.SDK.Json.JsonString(DYN_WHERE_LIST));
      BranoMex.SDK.Json.JsonArray itemsJson = new BranoMex.SDK.Json.JsonArray();
      node.AddTextItem(DYN_WHERE_ITEMS, itemsJson);
      for (int index = 0; index < this.Count; ++index)
      {
        if (this[index] != null)
        {
          BranoMex.SDK.Json.JsonObject itemJson = new BranoMex.SDK.Json.JsonObject();
          this[index].WriteToJson(itemJson);
          itemsJson.Add(itemJson);
        }
      }
    }

    public override void ExtractAllParams(SchemaParameterCollection parameters)
    {
      // Unlike ToSQLString and the writers, this loop and the loops below call each item with no
      // null check, so they need every item to be non-null.
      for (int index = 0; index < this.Count; ++index)
        this[index].ExtractAllParams(parameters);
    }

    public override void ExtractAllFieldNames(List<string> fieldNames)
    {
      for (int index = 0; index < this.Count; ++index)
        this[index].ExtractAllFieldNames(fieldNames);
    }

    public override void ExtractAllConstantExpression(List<ConstantExpression> expressions)
    {
      for (int index = 0; index < this.Count; ++index)
        this[index].ExtractAllConstantExpression(expressions);
    }

    public override void ApplyFieldMapping(SchemaColumnMappingCollection columnMappings)
    {
      for (int index = 0; index < this.Count; ++index)
        this[index].ApplyFieldMapping(columnMappings);
    }

    public override void ApplyTableMapping(string schemaTable, string databaseTable)
    {
      for (int index = 0; index < this.Count; ++index)
        this[index].ApplyTableMapping(schemaTable, databaseTable);
    }

    public override void ApplyTableNameOrAlias(string name)
    {
      for (int index = 0; index < this.Count; ++index)
        this[index].ApplyTableNameOrAlias(name);
    }

    public override WhereExpression ApplySourceTableNumber(int number)
    {
      // Each slot is overwritten with the item's returned expression, because that call may return
      // a different instance from the one stored.
      for (int index = 0; index < this.Count; ++index)
        this[index] = this[index].ApplySourceTableNumber(number);
      return this;
    }
  }
}
