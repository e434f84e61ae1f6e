/*
 * Holds a literal value in a where-expression together with its DataType, which is stored in the
 * inherited Type property. SerializeObject and DeserializeObject turn values into invariant text
 * and back, and both the XML and JSON readers and writers use them, so the two methods must stay
 * inverse for round trips to work. SQL rendering is chosen by the value's runtime type, not by its
 * declared DataType. A null value is stored as a null flag rather than as text.
 */
namespace BranoMex.DataAbstract.Expressions {
    using System;
    using System.Globalization;
    using BranoMex.DataAbstract.Schema;
    using System.Xml;
    using BranoMex.SDK.Json;
    
    
    public class ConstantExpression : ParameterExpression {
        
        /// <summary>
        /// The literal itself; null stands for SQL null.
        /// </summary>
        private object fValue;
        
        public ConstantExpression() {
        }
        
        /// <summary>
        /// Infers the DataType from the value's runtime type through FieldUtils.TypeToDataType. A
        /// null value gets default(DataType).
        /// </summary>
        public ConstantExpression(object value) : 
                this(value, ((value != null) 
                                    ? FieldUtils.TypeToDataType(value.GetType(), false) : default(DataType))) {
        }
        
        public ConstantExpression(object value, DataType type) {
            this.fValue = value;
            this.Type = type;
        }
        
        public override WhereKind Kind {
            get {
                return WhereKind.Constant;
            }
        }
        
        public object Value {
            get {
                return this.fValue;
            }
            set {
                this.fValue = value;
            }
        }
        
        /// <summary>
        /// Turns a value into the text form used by XML and JSON. A value whose runtime type does
        /// not match the DataType case throws when it is cast (Guid, Decimal, DateTime). Integer
        /// and boolean types use plain ToString(), so a Boolean becomes "True"/"False", which
        /// bool.Parse reads back.
        /// </summary>
        public static string SerializeObject(object value, DataType dataType) {
            long num;
            switch (dataType) {
                case DataType.DateTime:
                    // Gives whole seconds since 1970-01-01, with any sub-second part dropped by
                    // integer division and no time-zone conversion. For example, 1970-01-02 00:00
                    // gives "86400".
                    num = ((((System.DateTime)(value)).Ticks 
                                - new System.DateTime(1970, 1, 1).Ticks) 
                                / 10000000);
                    return num.ToString(System.Globalization.CultureInfo.InvariantCulture);
                case DataType.AutoInc:
                case DataType.Integer:
                case DataType.Int64:
                case DataType.Boolean:
                case DataType.LargeAutoInc:
                case DataType.Byte:
                case DataType.SByte:
                case DataType.UInt16:
                case DataType.Int16:
                case DataType.UInt32:
                case DataType.UInt64:
                    return value.ToString();
                case DataType.Binary:
                    return System.Convert.ToBase64String((value as byte[]));
                case DataType.Currency:
                    // Fixed-point scaling by 10000, truncated toward zero by the cast to long. For
                    // example, 12.34567 gives 123456.7, which becomes "123456".
                    num = ((long)((System.Convert.ToDecimal(value) * 10000m)));
                    return num.ToString(System.Globalization.CultureInfo.InvariantCulture);
                case DataType.Double:
                case DataType.Single:
                    {
                        double doubleValue = System.Convert.ToDouble(value);
                        return doubleValue.ToString(System.Globalization.NumberFormatInfo.InvariantInfo);
                    }
                case DataType.Guid:
                    {
                        System.Guid guidValue = ((System.Guid)(value));
                        return guidValue.ToString("D");
                    }
                case DataType.Xml:
                    return (value as XmlNode).OuterXml;
                case DataType.Decimal:
                    {
                        decimal decimalValue = ((decimal)(value));
                        return decimalValue.ToString(System.Globalization.NumberFormatInfo.InvariantInfo);
                    }
                default:
                    return value.ToString();
            }
        }
        
        /// <summary>
        /// Reverses SerializeObject for each DataType. String, IntPtr, Object and any unlisted type
        /// return the source text unchanged. Bad text throws from the Parse call, either
        /// FormatException or OverflowException.
        /// </summary>
        public static object DeserializeObject(string source, DataType dataType) {
            switch (dataType) {
                case DataType.DateTime:
                    // Seconds are scaled back to ticks and added to the 1970 epoch, so "86400"
                    // gives 1970-01-02 00:00 with an Unspecified Kind.
                    return new DateTime(((long.Parse(source) * 10000000) 
                                    + new System.DateTime(1970, 1, 1).Ticks));
                case DataType.Byte:
                    return byte.Parse(source);
                case DataType.SByte:
                    return sbyte.Parse(source);
                case DataType.Int16:
                    return short.Parse(source);
                case DataType.UInt16:
                    return ushort.Parse(source);
                case DataType.AutoInc:
                case DataType.Integer:
                    return int.Parse(source);
                case DataType.UInt32:
                    return uint.Parse(source);
                case DataType.Int64:
                case DataType.LargeAutoInc:
                    return long.Parse(source);
                case DataType.UInt64:
                    return ulong.Parse(source);
                case DataType.String:
                case DataType.IntPtr:
                case DataType.Object:
                    break;
                case DataType.Boolean:
                    return bool.Parse(source);
                case DataType.Binary:
                    return System.Convert.FromBase64String(source);
                case DataType.Currency:
                    // Undoes the ×10000 scaling, so "123456" gives 12.3456.
                    return ((decimal)(long.Parse(source)) / 10000m);
                case DataType.Double:
                    return double.Parse(source, System.Globalization.NumberFormatInfo.InvariantInfo);
                case DataType.Single:
                    return float.Parse(source, System.Globalization.NumberFormatInfo.InvariantInfo);
                case DataType.Guid:
                    return new Guid(source);
                case DataType.Xml:
                    // The text is parsed into a new XmlDocument and its root element is returned.
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(source);
                    return doc.DocumentElement;
                case DataType.Decimal:
                    return decimal.Parse(source, System.Globalization.NumberFormatInfo.InvariantInfo);
            }
            return source;
        }
        
        /// <summary>
        /// Writes the value as SQL literal text, chosen by runtime type code. Integral types are
        /// written raw. DateTime is written in single quotes in "r" (RFC 1123) format. Floating and
        /// decimal values use invariant formatting, so the decimal point is always ".". Char and
        /// String are wrapped in double quotes. Anything else, including Boolean, falls to
        /// ToString().
        /// </summary>
        public override void ToSQLString(System.Text.StringBuilder destination) {
            System.Type t;
            if ((this.fValue == null)) {
                destination.Append(DYN_WHERE_NULL);
                return;
            }
            t = this.fValue.GetType();
            switch (System.Type.GetTypeCode(t)) {
                case TypeCode.DBNull:
                case TypeCode.Empty:
                case TypeCode.Int16:
                case TypeCode.Int32:
                case TypeCode.Int64:
                case TypeCode.UInt16:
                case TypeCode.UInt32:
                case TypeCode.UInt64:
                case TypeCode.SByte:
                case TypeCode.Byte:
                    destination.Append(this.fValue.ToString());
                    break;
                case TypeCode.DateTime:
                    destination.Append(("\'" 
                                    + (((DateTime)(this.fValue)).ToString("r") + "\'")));
                    break;
                case TypeCode.Decimal:
                    destination.Append(((decimal)(this.fValue)).ToString(System.Globalization.NumberFormatInfo.InvariantInfo));
                    break;
                case TypeCode.Double:
                    destination.Append(((double)(this.fValue)).ToString(System.Globalization.NumberFormatInfo.InvariantInfo));
                    break;
                case TypeCode.Single:
                    destination.Append(((float)(this.fValue)).ToString(System.Globalization.NumberFormatInfo.InvariantInfo));
                    break;
                case TypeCode.Char:
                case TypeCode.String:
                    destination.Append(("\"" 
                                    + (this.fValue.ToString() + "\"")));
                    break;
                default:
                    destination.Append(this.fValue.ToString());
                    break;
            }
        }
        
        /// <summary>
        /// The type attribute is parsed case-insensitively, and a missing one keeps the current
        /// Type. A null attribute of "1" yields a null value. Otherwise the inner text is
        /// deserialized with the Type, so the type must be set before the value is parsed.
        /// InnerText includes CDATA content, so both text forms from WriteToXml read back.
        /// </summary>
        public override void ReadFromXml(System.Xml.XmlNode node) {
            string val = node.InnerText;
            XmlAttribute attr = node.Attributes[DYN_WHERE_TYPE];
            if ((attr != null)) {
                this.Type = ((DataType)(System.Enum.Parse(typeof(DataType), attr.Value, true)));
            }
            bool isNull = false;
            attr = node.Attributes[DYN_WHERE_NULL];
            if ((attr != null)) {
                isNull = (attr.Value == "1");
            }
            if (isNull) {
                this.fValue = null;
            }
            else {
                this.fValue = ConstantExpression.DeserializeObject(val, this.Type);
            }
        }
        
        /// <summary>
        /// Always writes the type attribute and a null flag ("1" or "0"). Text is written only for
        /// non-null values.
        /// </summary>
        public override void WriteToXml(System.Xml.XmlNode node) {
            XmlElement elConstant = node.OwnerDocument.CreateElement(DYN_WHERE_CONSTANT);
            node.AppendChild(elConstant);
            XmlAttribute attr = node.OwnerDocument.CreateAttribute(DYN_WHERE_TYPE);
            attr.Value = this.Type.ToString();
            elConstant.Attributes.Append(attr);
            attr = node.OwnerDocument.CreateAttribute(DYN_WHERE_NULL);
            attr.Value = ((this.fValue == null) ? "1" : "0");
            elConstant.Attributes.Append(attr);
            if ((this.fValue != null)) {
                string val = ConstantExpression.SerializeObject(this.fValue, this.Type);
                // Serialized text containing a newline is stored as a CDATA section; any other
                // text becomes a plain text node.
                if ((val.IndexOf('\n') >= 0)) {
                    elConstant.AppendChild(node.OwnerDocument.CreateCDataSection(val));
                }
                else {
                    elConstant.AppendChild(node.OwnerDocument.CreateTextNode(val));
                }
            }
        }
        
        /// <summary>
        /// A missing or non-string datatype item gives Unknown. The value is reset to null first
        /// and set only when a string value item is found, and it is deserialized using that Type.
        /// </summary>
        public override void ReadFromJson(JsonObject node) {
            JsonBaseObject dataTypeItem = node.FindTextItem(DYN_WHERE_DATATYPE);
            if (((dataTypeItem != null) 
                        && (dataTypeItem.Type == JsonObjectType.String))) {
                this.Type = ((DataType)(System.Enum.Parse(typeof(DataType), ((JsonString)(dataTypeItem)).Value, true)));
            }
            else {
                this.Type = DataType.Unknown;
            }
            this.fValue = null;
            JsonBaseObject nullItem = node.FindTextItem(DYN_WHERE_NULL);
            if (((nullItem != null) 
                        && (nullItem.Type == JsonObjectType.False))) {
                return;
            }
            JsonBaseObject valueItem = node.FindTextItem(DYN_WHERE_VALUE);
            if (((valueItem != null) 
                        && (valueItem.Type == JsonObjectType.String))) {
                this.fValue = ConstantExpression.DeserializeObject(((JsonString)(valueItem)).Value, this.Type);
            }
        }
        
        /// <summary>
        /// Calls Validate before writing. The datatype item is left out when the Type is Unknown,
        /// which matches the reader's fallback. A null value is written as a true null flag instead
        /// of a value item.
        /// </summary>
        public override void WriteToJson(JsonObject node) {
            this.Validate();
            node.AddTextItem(DYN_WHERE_TYPE, new JsonString(DYN_WHERE_CONSTANT));
            if ((this.Type != DataType.Unknown)) {
                node.AddTextItem(DYN_WHERE_DATATYPE, new JsonString(this.Type.ToString()));
            }
            if ((this.fValue != null)) {
                node.AddTextItem(DYN_WHERE_VALUE, new JsonString(ConstantExpression.SerializeObject(this.fValue, this.Type)));
            }
            else {
                node.AddTextItem(DYN_WHERE_NULL, new JsonTrue());
            }
        }
        
        /// <summary>
        /// Boolean constants are skipped. Every other constant, including a null-valued one, adds
        /// itself.
        /// </summary>
        public override void ExtractAllConstantExpression(System.Collections.Generic.List<BranoMex.DataAbstract.Expressions.ConstantExpression> expressions) {
            if ((this.fValue is bool)) {
                return;
            }
            expressions.Add(this);
        }
    }
}
