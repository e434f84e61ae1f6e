/*
 * Abstract base for the nodes of a dynamic where-clause tree, plus the static entry points that
 * turn XML or JSON text into such a tree and write it back out. Parsing runs from FromString to
 * FromXmlString or FromJsonString, then to FromXmlNode or FromJsonObject, which check the outer
 * query wrapper. It ends in ParseExpression, where CreateExpression maps the element name or JSON
 * "type" value to a concrete node, and that node reads its own contents through ReadFromXml or
 * ReadFromJson. Writing runs the other way: ToXmlNode and ToJsonString build the wrapper and call
 * the node's WriteToXml or WriteToJson. The knownTypes lookup table is the only shared state, and
 * it is built lazily on the first parse.
 */
using System.Text;
using System.Xml;
using System.Collections.Generic;

using BranoMex.DataAbstract.Schema;
using BranoMex.DataAbstract.Expressions;
using BranoMex.SDK.Json;
using System;

namespace BranoMex.DataAbstract.Expressions
{
    public abstract class WhereExpression
    {
        //XML Helpers

        static volatile Dictionary<string, int> knownTypes;

        /// <summary>
        /// Namespace given to the query element written by ToXmlNode. FromXmlNode checks only the
        /// local name "query" and does not check this namespace.
        /// </summary>
        const string DYN_WHERE_NAMESPACE = "http://schemas.vendor.example/dataabstract/queries/5.0";
        const string DYN_WHERE_NODE = "where";
        /// <summary>
        /// Value that ToJsonString writes into the top-level "type" field, and that FromJsonObject
        /// requires to find there before it reads the expression.
        /// </summary>
        protected const string DYN_WHERE_TYPE_VALUE = "query.where"; 

        //Xml/Json data
        protected const string DYN_WHERE_BETWEEN = "between";
        protected const string DYN_WHERE_BINARYOPERATION = "binaryoperation";
        protected const string DYN_WHERE_CONSTANT = "constant";
        protected const string DYN_WHERE_DATETIMENOW = "datetimenow";
        protected const string DYN_WHERE_DATETIMEPART = "datetimepart";
        protected const string DYN_WHERE_DATETIMETODAY = "datetimetoday";
        protected const string DYN_WHERE_FIELD = "field";
        protected const string DYN_WHERE_FUNCTION = "function";
        protected const string DYN_WHERE_LIST = "list";
        protected const string DYN_WHERE_MACRO = "macro";
        protected const string DYN_WHERE_NULL = "null";
        protected const string DYN_WHERE_PARAMETER = "parameter";
        protected const string DYN_WHERE_UNARYOPERATION = "unaryoperation";

        /// <summary>
        /// Attribute and property names that the concrete nodes use when they read and write their
        /// own contents.
        /// </summary>
        protected const string DYN_WHERE_DATATYPE = "datatype";
        protected const string DYN_WHERE_EXPRESSION = "expression";
        protected const string DYN_WHERE_ITEMS = "items";
        protected const string DYN_WHERE_KIND = "kind";
        protected const string DYN_WHERE_LEFT = "left";
        protected const string DYN_WHERE_LOWER = "lower";
        protected const string DYN_WHERE_NAME = "name";
        protected const string DYN_WHERE_OPERATOR = "operator";
        protected const string DYN_WHERE_PART = "part";
        protected const string DYN_WHERE_RIGHT = "right";
        protected const string DYN_WHERE_SIZE = "size";
        protected const string DYN_WHERE_TABLE = "table";
        protected const string DYN_WHERE_TYPE = "type";
        protected const string DYN_WHERE_UPPER = "upper";
        protected const string DYN_WHERE_VALUE = "value";

        protected WhereExpression()
        {
        }

        public abstract WhereKind Kind { get; }

        //SqlString
        public abstract void ToSQLString(StringBuilder destination);

        /// <summary>
        /// Returns the SQL rendering, so debugger views and string concatenation show the where
        /// clause as SQL.
        /// </summary>
        public override string ToString()
        {
            return ToSQLString();
        }

        public string ToSQLString()
        {
            var oSQLString = new StringBuilder();
            ToSQLString(oSQLString);
            return oSQLString.ToString();
        }

        //Xml
        public abstract void ReadFromXml(XmlNode node);

        public abstract void WriteToXml(XmlNode node);

        public abstract void ReadFromJson(JsonObject node);

        /// <summary>
        /// The base version only runs Validate, and the boolean result is not used, so an invalid
        /// tree is still written. Overrides decide for themselves whether to call it.
        /// </summary>
        public virtual void WriteToJson(JsonObject node)
        {
            this.Validate();
        }

        //xml-json
        private static Dictionary<string, int> PrepareKnownTypes()
        {
            // Capacity 13 matches the 13 entries. Each number here must match its case label in
            // CreateExpression, so adding a node type means editing both places.
            var dict = new Dictionary<string, int>(13);
            dict.Add(DYN_WHERE_BINARYOPERATION, 0);
            dict.Add(DYN_WHERE_UNARYOPERATION, 1);
            dict.Add(DYN_WHERE_CONSTANT, 2);
            dict.Add(DYN_WHERE_LIST, 3);
            dict.Add(DYN_WHERE_PARAMETER, 4);
            dict.Add(DYN_WHERE_FIELD, 5);
            dict.Add(DYN_WHERE_NULL, 6);
            dict.Add(DYN_WHERE_MACRO, 7);
            dict.Add(DYN_WHERE_BETWEEN, 8);
            dict.Add(DYN_WHERE_DATETIMENOW, 9);
            dict.Add(DYN_WHERE_DATETIMETODAY, 10);
            dict.Add(DYN_WHERE_DATETIMEPART, 11);
            dict.Add(DYN_WHERE_FUNCTION, 12);
            knownTypes = dict;
            return dict;
        }
        /// <summary>
        /// The Extract and Apply methods are hooks that do nothing at this level. Node types with
        /// children or names override them to collect or rewrite their parts.
        /// </summary>
        public virtual void ExtractAllParams(SchemaParameterCollection parameters)
        {
        }

        public virtual void ExtractAllFieldNames(List<string> fieldNames)
        {
        }

        public virtual void ExtractAllConstantExpression(List<ConstantExpression> expressions)
        {
        }

        public virtual void ApplyFieldMapping(SchemaColumnMappingCollection columnMappings)
        {
        }

        public virtual void ApplyTableMapping(string schemaTable, string databaseTable)
        {
        }

        public virtual void ApplyTableNameOrAlias(string name)
        {
        }

        /// <summary>
        /// Returns the same instance, so nodes that do not override this come back unchanged.
        /// </summary>
        public virtual WhereExpression ApplySourceTableNumber(int number)
        {
            return this;
        }

        //Common parse mechanism
        static WhereExpression CreateExpression(string aType)
        {
            // A null type, or one missing from the table, becomes -1 and reaches the default
            // throw. For example, "field" maps to 5 and produces a new FieldExpression, while
            // "Field" is not found because dictionary lookup is case-sensitive.
            switch (aType != null && (knownTypes ?? PrepareKnownTypes()).TryGetValue(aType, out int result)? result : -1)
            {
                case 0: //DYN_WHERE_BINARYOPERATION
                    return new BinaryExpression();
                case 1: // DYN_WHERE_UNARYOPERATION
                    return new UnaryExpression();
                case 2: // DYN_WHERE_CONSTANT
                    return new ConstantExpression();
                case 3: // DYN_WHERE_LIST
                    return new ListExpression();
                case 4: // DYN_WHERE_PARAMETER
                    return new ParameterExpression();
                case 5: // DYN_WHERE_FIELD
                    return new FieldExpression();
                case 6: // DYN_WHERE_NULL
                    return new NullExpression();
                case 7: // DYN_WHERE_MACRO
                    return new MacroExpression();
                case 8: // DYN_WHERE_BETWEEN
                    return new BetweenExpression();
                case 9: // DYN_WHERE_DATETIMENOW
                    return new DateTimeNowExpression();
                case 10: // DYN_WHERE_DATETIMETODAY
                    return new DateTimeTodayExpression();
                case 11: // DYN_WHERE_DATETIMEPART
                    return new DateTimePartExpression();
                case 12: // DYN_WHERE_FUNCTION
                    return new FunctionCallExpression();
                default:
                    throw new DAWhereParseXmlException("Unknown element type: " + aType);
            }
        }

        /// <summary>
        /// The element's local name picks the node type, for example &lt;binaryoperation&gt;
        /// becomes a BinaryExpression. The new node then reads its own attributes and children from
        /// the same element.
        /// </summary>
        public static WhereExpression ParseExpression(XmlNode node)
        {
            if (node == null)
                throw new DAWhereParseXmlException("Provided Xml Element is null. Source Xml Element is misformed.");

            if (node.NodeType != XmlNodeType.Element)
                throw new DAWhereParseXmlException("XmlElement expected. Current element is {0} ({1})", node.LocalName, node.NodeType);

            WhereExpression result = CreateExpression(node.LocalName);
            result.ReadFromXml(node);

            return result;
        }

        /// <summary>
        /// The object's "type" string picks the node type. A non-object, a missing type, or a
        /// non-string type throws before any node is created.
        /// </summary>
        public static WhereExpression ParseExpression(JsonBaseObject node)
        {
            if (node == null)
                throw new DAWhereParseJsonException("Provided Json Element is null. Source Json Element is misformed.");

            if (node.Type != JsonObjectType.Object)
                throw new DAWhereParseXmlException("Unsupported type. Expected Json Object.");

            var jsonNode = node as JsonObject;

            JsonBaseObject jsonBaseObject = jsonNode.FindTextItem(DYN_WHERE_TYPE);
            if (jsonBaseObject == null)
                throw new DAWhereParseXmlException("type tag is not found.");

            if (jsonBaseObject.Type != JsonObjectType.String)
                throw new DAWhereParseXmlException("Unsupported value for type tag.");

            WhereExpression result = CreateExpression((jsonBaseObject as JsonString).Value);
            result.ReadFromJson(jsonNode);

            return result;
        }

        /// <summary>
        /// When value is null, nothing is written and the tag is left out of the parent. The parent
        /// is cast to JsonObject, so passing another kind of JSON node throws.
        /// </summary>
        public static void WriteExpression(JsonBaseObject node, string tag, WhereExpression value)
        {
            if (value != null)
            {
                JsonObject objectExpression = new JsonObject();
                value.WriteToJson(objectExpression);
                ((JsonObject)node)?.AddTextItem(tag, objectExpression);
            }
        }

        //Public interface
        public XmlNode ToXmlNode()
        {
            // Builds a <query version="5.0"><where>…</where></query> fragment and returns the
            // query element rather than the document. FromXmlNode accepts the same shape.
            XmlDocument doc = new XmlDocument();
            // Whitespace is kept so that FromXmlNode sees the same layout it was written with.
            doc.PreserveWhitespace = true;

            //filter node
            XmlElement Filter = doc.CreateElement("query", DYN_WHERE_NAMESPACE);
            doc.AppendChild(Filter);

            //version
            var versionAttr = doc.CreateAttribute("version");
            versionAttr.Value = "5.0";
            doc.DocumentElement.Attributes.Append(versionAttr);

            //where node
            XmlElement where = doc.CreateElement(DYN_WHERE_NODE);
            Filter.AppendChild(where);

            WriteToXml(where);
            return Filter;
        }

        private static XmlNode FirstElement(XmlNode node)
        {
            // Returns the first element child, skipping text, whitespace and comments. Returns
            // null when the node has no element child.
            XmlNode child = node.FirstChild;
            while (child != null && child.NodeType != XmlNodeType.Element)
                child = child.NextSibling;
            return child;
        }

        public static WhereExpression FromXmlNode(XmlNode node)
        {
            // A null node means there is no filter, so it gives null instead of throwing.
            if (node == null)
                return null;

            if (node.LocalName != "query")
                throw new DAWhereParseXmlException("Invalid xml node for where queries");

            // The where element must be the first element child; whitespace or comments before it
            // are skipped.
            node = FirstElement(node);

            if (node.LocalName != DYN_WHERE_NODE)
                throw new DAWhereParseXmlException("No 'where' node found in query");

            // Only the first element child of where is parsed; any further siblings are ignored.
            return ParseExpression(FirstElement(node));
        }

        public static WhereExpression FromString(string value)
        {
            if (string.IsNullOrEmpty(value))
                return null;
            
            // The format is chosen from the first character only. Leading whitespace is not
            // skipped, so " <query…" reaches the default branch and throws SerializerException.
            switch (value[0])
            {
                case '<':
                    return FromXmlString(value);
                    
                case '{':
                    return FromJsonString(value);
                    
                default:
                    throw new BranoMex.SDK.Exceptions.SerializerException("Unexpected file format for Dynamic Where.");
            }
        }

        public static WhereExpression FromXmlString(string xml)
        {
            if (String.IsNullOrEmpty(xml))
                throw new DAWhereParseXmlException("Dynamic Where Xml string is empty or null");

            XmlDocument doc = new XmlDocument();
            doc.PreserveWhitespace = true;

            // Malformed XML comes out as DAWhereParseXmlException instead of XmlException,
            // matching the other parse failures.
            try
            {
                doc.LoadXml(xml);
            }
            catch (XmlException)
            {
                throw new DAWhereParseXmlException("Dynamic Where Xml string is misformed");
            }
                
            // The document element is expected to be the query element that ToXmlNode produces.
            return FromXmlNode(doc.DocumentElement);
        }

        /// <summary>
        /// Expects the wrapper {"type":"query.where","expression":{…}}. It checks that type exists
        /// and has the right value before it looks for expression.
        /// </summary>
        public static WhereExpression FromJsonObject(JsonObject node)
        {
            if (node == null)
                return null;

            JsonBaseObject objectType = node.FindTextItem(DYN_WHERE_TYPE);

            if (objectType == null)
                throw new BranoMex.DataAbstract.Expressions.DAWhereParseJsonException("Invalid json node for where queries.");

            if (objectType.Type != JsonObjectType.String || (objectType as JsonString).Value != DYN_WHERE_TYPE_VALUE)
                throw new BranoMex.DataAbstract.Expressions.DAWhereParseJsonException("Invalid value of json node for where queries.");            

            objectType = node.FindTextItem(DYN_WHERE_EXPRESSION);

            if (objectType == null)
                throw new DAWhereParseJsonException("expressiontag is not found.");

            if (objectType.Type != JsonObjectType.Object)
                throw new DAWhereParseJsonException("Invalid value of expression tag.");
          
            return ParseExpression(objectType as JsonObject);
        }

        public static WhereExpression FromJsonString(string json)
        {
            // The whole text is tokenized into one JsonObject, and only then is the wrapper
            // checked by FromJsonObject.
            JsonObject jsonData = new JsonObject();

            JsonTokenizer Tokenizer = new JsonTokenizer(json);
            jsonData.Deserialize(Tokenizer);
            return FromJsonObject(jsonData);
        }

        public static string FromStringToSql(string xml)
        {
            // Null or empty input gives an empty string, not null. Otherwise, for example, a
            // "<query…>" string is parsed into a tree and rendered as SQL text.
            if (string.IsNullOrEmpty(xml))
                return string.Empty;

            return WhereExpression.FromString(xml).ToSQLString();
        }

        /// <summary>
        /// When both sides are present, a new binary node joins them. When only one side is
        /// present, that same instance is returned, not a copy. When both are null, the result is
        /// null. For example, Combine(a, null) returns a.
        /// </summary>
        public static WhereExpression Combine(WhereExpression left, WhereExpression right, BinaryOperator @operator)
        {
            if (left != null && right != null)
                return new BinaryExpression(left, right, @operator);

            if (left != null)
                return left;

            if (right != null)
                return right;

            return null;
        }

        public static WhereExpression Combine(WhereExpression left, WhereExpression right)
        {
            return Combine(left, right, BinaryOperator.And);
        }

        public static bool Validate(WhereExpression expression)
        {
            string errors;
            // Passes no list of allowed fields, so any field name is accepted. The result is true
            // only when the validator reports zero errors, and the error text is dropped.
            return (WhereValidator.ValidateExpression(expression, null, out errors) == 0);
        }

        public bool Validate()
        {
            return WhereExpression.Validate(this);
        }

        public string ToXmlString()
        {
            XmlNode node = this.ToXmlNode();
            return node.OuterXml;
        }

        public string ToJsonString()
        {
            // Writes the same wrapper that FromJsonObject checks, so FromJsonString can read this
            // output back.
            JsonObject whereJson = new JsonObject();
            whereJson.AddTextItem(DYN_WHERE_TYPE, new JsonString(DYN_WHERE_TYPE_VALUE));

            JsonObject expressionJson = new JsonObject();
            WriteToJson(expressionJson);
            whereJson.AddTextItem(DYN_WHERE_EXPRESSION, expressionJson);

            StringBuilder stringBuilder = new StringBuilder(128);

            JsonWriter jsonWriter = new JsonWriter(stringBuilder, true);
            whereJson.Serialize(jsonWriter);

            return stringBuilder.ToString();
        }
    }
}
