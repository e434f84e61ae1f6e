/*
 * Stateless leaf expression for the current date. It renders as "date()" in SQL text, writes an
 * empty element in XML and only its type tag in JSON, so both read methods have nothing to
 * restore. Any traversal it does not override comes from WhereExpression.
 */
namespace BranoMex.DataAbstract.Expressions {
    using System.Xml;
    using BranoMex.SDK.Json;
    
    
    public class DateTimeTodayExpression : WhereExpression {
        
        public DateTimeTodayExpression() {
        }
        
        public override WhereKind Kind {
            get {
                return WhereKind.DateTimeToday;
            }
        }
        
        public override void ToSQLString(System.Text.StringBuilder destination) {
            destination.Append("date()");
        }
        
        public override void ReadFromXml(System.Xml.XmlNode node) {
        }
        
        public override void WriteToXml(System.Xml.XmlNode node) {
            XmlElement elExpression = node.OwnerDocument.CreateElement(DYN_WHERE_DATETIMETODAY);
            node.AppendChild(elExpression);
        }
        
        public override void ReadFromJson(JsonObject node) {
        }
        
        public override void WriteToJson(JsonObject node) {
            base.WriteToJson(node);
            node.AddTextItem(DYN_WHERE_TYPE, new JsonString(DYN_WHERE_DATETIMETODAY));
        }
    }
}
