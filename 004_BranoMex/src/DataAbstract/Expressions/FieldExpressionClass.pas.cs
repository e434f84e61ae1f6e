/*
 * Names a column, optionally qualified by a table, and renders it as "table.field" or just
 * "field". XML stores the name as element text and the table in a "tablename" attribute. JSON
 * stores the name and the table as separate items, each left out when empty. The mapping methods
 * rewrite these names in place. Applying a source table number replaces a field named
 * "@SourceTable" with an integer constant.
 */
namespace BranoMex.DataAbstract.Expressions {
    using System;
    using BranoMex.DataAbstract.Schema;
    using System.Xml;
    using BranoMex.SDK.Json;
    
    
    public class FieldExpression : WhereExpression {
        
        private string fFieldName;
        
        private string fTableName;

        public FieldExpression() {
        }
        
        public FieldExpression(string tableName, string fieldName) : base() {
            this.fTableName = tableName;
            this.fFieldName = fieldName;
        }
        
        /// <summary>
        /// The table is left null, so the field renders unqualified.
        /// </summary>
        public FieldExpression(string fieldName) :
                this(null, fieldName) {
        }
        
        public string FieldName {
            get {
                return this.fFieldName;
            }
            set {
                this.fFieldName = value;
            }
        }
        
        public string TableName {
            get {
                return this.fTableName;
            }
            set {
                this.fTableName = value;
            }
        }
        
        public override WhereKind Kind {
            get {
                return WhereKind.Field;
            }
        }
        
        /// <summary>
        /// The name is qualified only when the table is non-empty. For example, ("Orders", "Id")
        /// gives "Orders.Id", and (null, "Id") gives "Id".
        /// </summary>
        public override void ToSQLString(System.Text.StringBuilder destination) {
            if ((string.IsNullOrEmpty(this.fTableName) == false)) {
                destination.Append(string.Format("{0}.", fTableName));
            }
            destination.Append(this.fFieldName);
        }
        
        /// <summary>
        /// A missing tablename attribute resets the table to null. The JSON reader resets it to an
        /// empty string instead; both render unqualified.
        /// </summary>
        public override void ReadFromXml(System.Xml.XmlNode node) {
            this.fFieldName = node.InnerText;
            XmlAttribute tableAttr = node.Attributes["tablename"];
            if ((tableAttr != null)) {
                this.fTableName = tableAttr.Value;
            }
            else {
                this.fTableName = null;
            }
        }
        
        public override void WriteToXml(System.Xml.XmlNode node) {
            XmlElement elExpression = node.OwnerDocument.CreateElement(DYN_WHERE_FIELD);
            node.AppendChild(elExpression);
            elExpression.AppendChild(node.OwnerDocument.CreateTextNode(this.fFieldName));
            if ((string.IsNullOrEmpty(this.fTableName) == false)) {
                elExpression.SetAttribute("tablename", this.fTableName);
            }
        }
        
        /// <summary>
        /// A missing or non-string field or table item becomes string.Empty.
        /// </summary>
        public override void ReadFromJson(JsonObject node) {
            JsonBaseObject fieldItem = node.FindTextItem(DYN_WHERE_FIELD);
            if (((fieldItem != null) 
                        && (fieldItem.Type == JsonObjectType.String))) {
                this.fFieldName = ((JsonString)(fieldItem)).Value;
            }
            else {
                this.fFieldName = string.Empty;
            }
            fieldItem = node.FindTextItem(DYN_WHERE_TABLE);
            if (((fieldItem != null) 
                        && (fieldItem.Type == JsonObjectType.String))) {
                this.fTableName = ((JsonString)(fieldItem)).Value;
            }
            else {
                this.fTableName = string.Empty;
            }
        }
        
        public override void WriteToJson(JsonObject node) {
            base.WriteToJson(node);
            node.AddTextItem(DYN_WHERE_TYPE, new JsonString(DYN_WHERE_FIELD));
            if ((string.IsNullOrEmpty(this.fFieldName) == false)) {
                node.AddTextItem(DYN_WHERE_FIELD, new JsonString(this.fFieldName));
            }
            if ((string.IsNullOrEmpty(this.fTableName) == false)) {
                node.AddTextItem(DYN_WHERE_TABLE, new JsonString(this.fTableName));
            }
        }
        
        /// <summary>
        /// Adds the name as it is, even when it is null or already in the list.
        /// </summary>
        public override void ExtractAllFieldNames(System.Collections.Generic.List<string> fieldNames) {
            fieldNames.Add(this.fFieldName);
        }
        
        /// <summary>
        /// Looks up a mapping by the current field name and replaces the name with its SQLOrigin. A
        /// name with no mapping is left unchanged.
        /// </summary>
        public override void ApplyFieldMapping(SchemaColumnMappingCollection columnMappings) {
            SchemaColumnMapping map = columnMappings.FindItem(this.fFieldName);
            if ((map != null)) {
                this.fFieldName = map.SQLOrigin;
            }
        }
        
        public override void ApplyTableMapping(string schemaTable, string databaseTable) {
            // The comparison is ordinal and case-insensitive, so "ORDERS" matches "Orders". An
            // unqualified field (null table) matches only a null schemaTable.
            if (string.Equals(schemaTable, fTableName, StringComparison.OrdinalIgnoreCase)) {
                this.fTableName = databaseTable;
            }
        }
        
        /// <summary>
        /// A null or empty name leaves the table as it was. Any other name overwrites whatever
        /// table was set.
        /// </summary>
        public override void ApplyTableNameOrAlias(string name) {
            if (string.IsNullOrEmpty(name)) {
                return;
            }
            this.fTableName = name;
        }
        
        public override WhereExpression ApplySourceTableNumber(int number) {
            // The match is exact and case-sensitive. It returns a new Integer constant (number 2
            // renders as "2") instead of changing this field, so the caller must store the result.
            if ((this.fFieldName == "@SourceTable")) {
                return new ConstantExpression(number, DataType.Integer);
            }
            return this;
        }
    }
}
