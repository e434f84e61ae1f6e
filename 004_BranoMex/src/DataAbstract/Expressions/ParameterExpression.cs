/*
 * Represents a named query parameter with a data type and size, rendered in SQL as a colon
 * followed by the name. XML stores the name as element text, with type and size attributes. JSON
 * stores them as separate name, data-type and size items. ExtractAllParams adds a matching input
 * SchemaParameter to a collection, skipping names it already contains.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using BranoMex.DataAbstract.Schema;
using BranoMex.SDK;

#nullable disable
namespace BranoMex.DataAbstract.Expressions
{
  public class ParameterExpression : WhereExpression
  {
    private string fParameterName;
    private DataType fDataType;
    private int fSize;

    public ParameterExpression()
    {
    }

    public ParameterExpression(string name, DataType type, int size)
    {
      this.fParameterName = name;
      this.fDataType = type;
      this.fSize = size;
    }

    public string ParameterName
    {
      get => this.fParameterName;
      set => this.fParameterName = value;
    }

    public DataType Type
    {
      get => this.fDataType;
      set => this.fDataType = value;
    }

    public int Size
    {
      get => this.fSize;
      set => this.fSize = value;
    }

    public override WhereKind Kind => WhereKind.Parameter;

    public override void ToSQLString(StringBuilder destination)
    {
      // A parameter named id renders as :id, and a null name renders as a lone colon.
      destination.Append(':');
      destination.Append(this.fParameterName);
    }

    public override void ReadFromXml(XmlNode node)
    {
      this.fParameterName = node.InnerText;
      // In XML the data type sits in the DYN_WHERE_TYPE attribute, whereas in JSON that key holds
      // the node type tag and the data type uses DYN_WHERE_DATATYPE. Missing attributes leave the
      // current values in place.
      XmlAttribute attribute = node.Attributes[DYN_WHERE_TYPE];
      if (attribute != null)
        this.fDataType = (DataType) Enum.Parse(typeof (DataType), attribute.Value, true);
      attribute = node.Attributes[DYN_WHERE_SIZE];
      if (attribute == null)
        return;
      // Convert.ToInt32 throws on text that is not an integer.
      this.fSize = Convert.ToInt32(attribute.Value);
    }

    public override void WriteToXml(XmlNode node)
    {
      // Type and size attributes are always written, even for DataType.Unknown and a size of 0.
      // WriteToJson instead leaves those defaults out.
      XmlElement element = node.OwnerDocument.CreateElement(DYN_WHERE_PARAMETER);
      element.InnerText = this.fParameterName;
      XmlAttribute typeAttribute = node.OwnerDocument.CreateAttribute(DYN_WHERE_TYPE);
      typeAttribute.Value = this.fDataType.ToString();
      element.Attributes.Append(typeAttribute);
      XmlAttribute sizeAttribute = node.OwnerDocument.CreateAttribute(DYN_WHERE_SIZE);
      sizeAttribute.Value = this.fSize.ToString();
      element.Attributes.Append(sizeAttribute);
      node.AppendChild(element);
    }

    public override void ReadFromJson(BranoMex.SDK.Json.JsonObject node)
    {
      BranoMex.SDK.Json.JsonBaseObject json = node.FindTextItem(DYN_WHERE_NAME);
      if (json != null && json.Type == BranoMex.SDK.Json.JsonObjectType.String)
        this.fParameterName = ((BranoMex.SDK.Json.JsonString) json).Value;
      json = node.FindTextItem(DYN_WHERE_DATATYPE);
      if (json != null && json.Type == BranoMex.SDK.Json.JsonObjectType.String)
        this.fDataType = (DataType) Enum.Parse(typeof (DataType), ((BranoMex.SDK.Json.JsonString) json).Value, true);
      json = node.FindTextItem(DYN_WHERE_SIZE);
      if (json == null || json.Type != BranoMex.SDK.Json.JsonObjectType.Number)
        return;
      // decimal.ToInt32 drops the fraction toward zero, so 10.7 becomes 10, and it throws
      // OverflowException outside the int range.
      this.fSize = decimal.ToInt32(((BranoMex.SDK.Json.JsonNumber) json).AsDecimal);
    }

    public override void WriteToJson(BranoMex.SDK.Json.JsonObject node)
    {
      base.WriteToJson(node);
      node.AddTextItem(DYN_WHERE_TYPE, new BranoMex.SDK.Json.JsonString(DYN_WHERE_PARAMETER));
      // An empty name, an Unknown type and a zero size are left out, and ReadFromJson then keeps
      // whatever values the object already had for those missing items.
      if (!string.IsNullOrEmpty(this.fParameterName))
        node.AddTextItem(DYN_WHERE_NAME, new BranoMex.SDK.Json.JsonString(this.fParameterName));
      if (this.fDataType != DataType.Unknown)
        node.AddTextItem(DYN_WHERE_DATATYPE, new BranoMex.SDK.Json.JsonString(this.fDataType.ToString()));
      if (this.fSize == 0)
        return;
      node.AddTextItem(DYN_WHERE_SIZE, new BranoMex.SDK.Json.JsonNumber((object) this.fSize));
    }

    public override void ExtractAllParams(SchemaParameterCollection parameters)
    {
      // Only the first occurrence of a name is added, so its type and size win over later
      // expressions with the same name. A null name adds nothing.
      if (this.fParameterName == null || parameters.Contains(this.fParameterName))
        return;
      SchemaParameter schemaParameter = parameters.Add(this.fParameterName);
      schemaParameter.DataType = this.fDataType;
      schemaParameter.Size = this.fSize;
      schemaParameter.Direction = ParameterDirection.In;
    }
  }
}
