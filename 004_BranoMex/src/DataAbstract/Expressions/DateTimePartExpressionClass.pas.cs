/*
 * Wraps one operand with a DateTimePart selector and renders it as "datepart(operand, part)". For
 * example, Year over the field OrderDate gives "datepart(OrderDate, year)". The part name and
 * operand are read and written as XML and JSON. Every traversal is passed to the operand and
 * skipped when the operand is null.
 */
namespace BranoMex.DataAbstract.Expressions {
    using BranoMex.DataAbstract.Schema;
    using System;
    using System.Globalization;
    using System.Xml;
    using BranoMex.SDK.Json;
    using System.Collections.Generic;
    
    
    public class DateTimePartExpression : WhereExpression {
        
        private WhereExpression fExpression;
        
        private DateTimePart fPart;
        
        public DateTimePartExpression() {
        }
        
        /// <summary>
        /// Both arguments are stored as given; a null operand is allowed, and the methods below
        /// check for it.
        /// </summary>
        public DateTimePartExpression(WhereExpression expression, DateTimePart part) {
            this.fExpression = expression;
            this.fPart = part;
        }
        
        public WhereExpression Expression {
            get {
                return this.fExpression;
            }
            set {
                this.fExpression = value;
            }
        }
        
        public DateTimePart Part {
            get {
                return this.fPart;
            }
            set {
                this.fPart = value;
            }
        }
        
        public override WhereKind Kind {
            get {
                return WhereKind.DateTimePart;
            }
        }
        
        /// <summary>
        /// A null operand leaves its slot empty, for example "datepart(, year)".
        /// </summary>
        public override void ToSQLString(System.Text.StringBuilder destination) {
            destination.Append("datepart(");
            if ((this.fExpression != null)) {
                this.fExpression.ToSQLString(destination);
            }
            destination.Append(", ");
            // The enum name is lower-cased with the invariant culture, so the SQL text does not
            // change with the thread's culture.
            destination.Append(this.fPart.ToString().ToLower(CultureInfo.InvariantCulture));
            destination.Append(")");
        }
        
        /// <summary>
        /// Only the first child element is read as the operand. A missing part attribute keeps the
        /// current part.
        /// </summary>
        public override void ReadFromXml(System.Xml.XmlNode node) {
            XmlAttribute attr = node.Attributes[DYN_WHERE_PART];
            if ((attr != null)) {
                this.fPart = ((DateTimePart)(System.Enum.Parse(typeof(DateTimePart), attr.Value, true)));
            }
            this.fExpression = WhereExpression.ParseExpression(node.SelectSingleNode("*"));
        }
        
        /// <summary>
        /// The part attribute holds the enum name as declared, which the reader parses
        /// case-insensitively. The operand is nested as the element's only child and is left out
        /// when null.
        /// </summary>
        public override void WriteToXml(System.Xml.XmlNode node) {
            XmlElement elExpression = node.OwnerDocument.CreateElement(DYN_WHERE_DATETIMEPART);
            node.AppendChild(elExpression);
            XmlAttribute attr = elExpression.OwnerDocument.CreateAttribute(DYN_WHERE_PART);
            attr.Value = this.fPart.ToString();
            elExpression.Attributes.Append(attr);
            if ((this.fExpression != null)) {
                this.fExpression.WriteToXml(elExpression);
            }
        }
        
        /// <summary>
        /// A missing or non-string part item falls back to Year, whereas the XML reader keeps the
        /// current part in that case.
        /// </summary>
        public override void ReadFromJson(JsonObject node) {
            JsonBaseObject partItem = node.FindTextItem(DYN_WHERE_PART);
            if (((partItem != null) 
                        && (partItem.Type == JsonObjectType.String))) {
                this.fPart = ((DateTimePart)(System.Enum.Parse(typeof(DateTimePart), ((JsonString)(partItem)).Value, true)));
            }
            else {
                this.fPart = DateTimePart.Year;
            }
            this.fExpression = WhereExpression.ParseExpression(node.FindTextItem(DYN_WHERE_EXPRESSION));
        }
        
        /// <summary>
        /// Shared base data is written first, then the type tag, the part name, and the operand
        /// under the expression key.
        /// </summary>
        public override void WriteToJson(JsonObject node) {
            base.WriteToJson(node);
            node.AddTextItem(DYN_WHERE_TYPE, new JsonString(DYN_WHERE_DATETIMEPART));
            node.AddTextItem(DYN_WHERE_PART, new JsonString(this.fPart.ToString()));
            WhereExpression.WriteExpression(node, DYN_WHERE_EXPRESSION, this.fExpression);
        }
        
        public override void ExtractAllParams(SchemaParameterCollection parameters) {
            if ((this.fExpression != null)) {
                this.fExpression.ExtractAllParams(parameters);
            }
        }
        
        public override void ExtractAllFieldNames(System.Collections.Generic.List<string> fieldNames) {
            if ((this.fExpression != null)) {
                this.fExpression.ExtractAllFieldNames(fieldNames);
            }
        }
        
        public override void ExtractAllConstantExpression(System.Collections.Generic.List<BranoMex.DataAbstract.Expressions.ConstantExpression> expressions) {
            if ((this.fExpression != null)) {
                this.fExpression.ExtractAllConstantExpression(expressions);
            }
        }
        
        public override void ApplyFieldMapping(SchemaColumnMappingCollection columnMappings) {
            if ((this.fExpression != null)) {
                this.fExpression.ApplyFieldMapping(columnMappings);
            }
        }
        
        public override void ApplyTableMapping(string schemaTable, string databaseTable) {
            if ((this.fExpression != null)) {
                this.fExpression.ApplyTableMapping(schemaTable, databaseTable);
            }
        }
        
        public override void ApplyTableNameOrAlias(string name) {
            if ((this.fExpression != null)) {
                this.fExpression.ApplyTableNameOrAlias(name);
            }
        }
        
        public override WhereExpression ApplySourceTableNumber(int number) {
            if ((this.fExpression != null)) {
                this.fExpression = this.fExpression.ApplySourceTableNumber(number);
            }
            return this;
        }
    }
}
