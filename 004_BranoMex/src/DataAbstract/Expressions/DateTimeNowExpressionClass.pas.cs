/*
 * Stateless leaf expression for the current date and time. It renders as "now()" in SQL text,
 * writes an empty element in XML and only its type tag in JSON, so both read methods have nothing
 * to restore. Any traversal it does not override comes from WhereExpression.
 */
namespace BranoMex.DataAbstract.Expressions {
    using System.Xml;
    using BranoMex.SDK.Json;
    
    
    public class DateTimeNowExpression : WhereExpression {
        
        public DateTimeNowExpression() {
        }
        
        public override WhereKind Kind {
            get {
                return WhereKind.DateTimeNow;
            }
        }
        
        public override void ToSQLString(System.Text.StringBuilder destination) {
            destination.Append("now()");
        }
        
        public override void ReadFromXml(System.Xml.XmlNode node) {
        }
        
        public override void WriteToXml(System.Xml.XmlNode node) {
            XmlElement elExpression = node.OwnerDocument.CreateElement(DYN_WHERE_DATETIMENOW);
            node.AppendChild(elExpression);
        }
        
        public override void ReadFromJson(JsonObject node) {
        }
        
        public override void WriteToJson(JsonObject node) {
            base.WriteToJson(node);
            node.AddTextItem(DYN_WHERE_TYPE, new JsonString(DYN_WHERE_DATETIMENOW));
        }
    }
}
