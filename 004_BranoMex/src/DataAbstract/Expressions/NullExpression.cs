/*
 * Represents the SQL null literal. The same DYN_WHERE_NULL constant serves as the SQL text, the
 * XML element name and the JSON type tag, and both readers do nothing because the expression
 * carries no state.
 */
using System.Text;
using System.Xml;
using System.Xml.XPath;

#nullable disable
namespace BranoMex.DataAbstract.Expressions
{
  public class NullExpression : WhereExpression
  {
    public override WhereKind Kind => WhereKind.Null;

    public override void ToSQLString(StringBuilder destination) => destination.Append(DYN_WHERE_NULL);

    public override void ReadFromXml(XmlNode node)
    {
    }

    public override void WriteToXml(XmlNode node) => node.AppendChild(node.OwnerDocument.CreateElement(DYN_WHERE_NULL));

    public override void ReadFromJson(BranoMex.SDK.Json.JsonObject node)
    {
    }

    public override void WriteToJson(BranoMex.SDK.Json.JsonObject node)
    {
      base.WriteToJson(node);
      node.AddTextItem(DYN_WHERE_TYPE, new BranoMex.SDK.Json.JsonString(DYN_WHERE_NULL));
    }
  }
}
