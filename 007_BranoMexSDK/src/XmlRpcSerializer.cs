namespace BranoMex.SDK
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Xml;
    using BranoMex.SDK.Types;

    /// <summary>
    /// The serializer of XmlRpcMessage: writes XML-RPC &lt;value&gt; elements into the current
    /// container (the message's &lt;params&gt;, an array's &lt;data&gt; or a &lt;struct&gt;) and reads
    /// them back, params and array items in order, struct members by name. Types that XML-RPC
    /// lacks (Int64, Decimal, Currency, Guid, enums, XML) travel as strings in invariant form, null
    /// as &lt;nil/&gt;.
    /// </summary>
    public class XmlRpcSerializer : Serializer
    {
        /// <summary>
        /// This is compact ISO 8601 with no offset. FFFFFFF prints fraction digits only as far as
        /// they are non-zero, so 6.5 seconds gives "06.5", and whole seconds drop the dot too.
        /// </summary>
        private const string DateTimeFormat = "yyyyMMdd'T'HH':'mm':'ss.FFFFFFF";
        /// <summary>
        /// Reading also accepts the dashed date form.
        /// </summary>
        private static readonly string[] DateTimeFormats = { DateTimeFormat, "yyyy'-'MM'-'dd'T'HH':'mm':'ss.FFFFFFF" };

        private readonly XmlRpcMessage fMessage;
        /// <summary>
        /// Each entry saves the container and positional index from before a Push.
        /// </summary>
        private readonly Stack<KeyValuePair<XmlElement, int>> fStack = new Stack<KeyValuePair<XmlElement, int>>();
        private XmlElement fContainer;
        /// <summary>
        /// This counts the values of the current container already read in order; structs do not
        /// use it.
        /// </summary>
        private int fIndex;

        public XmlRpcSerializer(XmlRpcMessage message, XmlElement container)
        {
            fMessage = message;
            fContainer = container;
        }

        public override void WriteToStream(Stream stream)
        {
            fMessage.WriteToStream(stream);
        }

        public override void ReadFromStream(Stream stream)
        {
            fMessage.ReadFromStream(stream);
        }

        #region values
        private void Push(XmlElement container)
        {
            fStack.Push(new KeyValuePair<XmlElement, int>(fContainer, fIndex));
            fContainer = container;
            fIndex = 0;
        }

        private void Pop()
        {
            var saved = fStack.Pop();
            fContainer = saved.Key;
            fIndex = saved.Value;
        }

        internal static XmlElement Add(XmlNode parent, string name, string text = null)
        {
            // The parent may be the document itself, whose OwnerDocument is null. A null text
            // leaves the element empty, as in <nil/>.
            var element = (parent as XmlDocument ?? parent.OwnerDocument).CreateElement(name);
            if (text != null)
                element.InnerText = text;
            parent.AppendChild(element);
            return element;
        }

        /// <summary>A new empty &lt;value&gt; in the current container.</summary>
        private XmlElement AddValue(string name)
        {
            switch (fContainer.LocalName)
            {
                case "params":
                    // A response's <params> may hold only one <param>; a second value throws
                    // before anything is added.
                    if (fMessage.XmlRpcType == XmlRpcType.Response && fContainer.HasChildNodes)
                        throw new XmlRpcSerializationException("An XML-RPC response carries a single value; '" + name + "' is one too many.");
                    return Add(Add(fContainer, "param"), "value");
                case "struct":
                    var member = Add(fContainer, "member");
                    // A null name gives a member with an empty <name>.
                    Add(member, "name", name ?? String.Empty);
                    return Add(member, "value");
                default:
                    // Inside an array's <data>, values are bare.
                    return Add(fContainer, "value");
            }
        }

        private void WriteValue(string name, string type, string text)
        {
            // The value wraps one typed element, as in <value><i4>5</i4></value>.
            Add(AddValue(name), type, text);
        }

        private static IEnumerable<XmlElement> Elements(XmlNode node, string name)
        {
            // A null name takes every child element.
            foreach (XmlNode child in node.ChildNodes)
                if (child is XmlElement && (name == null || child.LocalName == name))
                    yield return (XmlElement)child;
        }

        internal static XmlElement Element(XmlNode node, string name)
        {
            foreach (var element in Elements(node, name))
                return element;
            return null;
        }

        /// <summary>The next &lt;value&gt; of the current container, or null when there is none.</summary>
        private XmlElement ReadValue(string name)
        {
            // With no container there is nothing to read, and callers treat the result as a
            // missing value.
            if (fContainer == null)
                return null;
            // Struct members are found by name, not position: an exact match wins, else the first
            // case-insensitive one. Members without <name> are skipped.
            if (fContainer.LocalName == "struct")
            {
                XmlElement found = null;
                foreach (var member in Elements(fContainer, "member"))
                {
                    var memberName = Element(member, "name");
                    if (memberName == null)
                        continue;
                    if (memberName.InnerText == name)
                        return Element(member, "value");
                    if (found == null && String.Equals(memberName.InnerText, name, StringComparison.OrdinalIgnoreCase))
                        found = Element(member, "value");
                }
                return found;
            }
            // In <params> and <data> the name is ignored and values come in order. fIndex moves
            // only on a hit, so reading past the end keeps returning null.
            var index = 0;
            foreach (var item in Elements(fContainer, fContainer.LocalName == "params" ? "param" : "value"))
                if (index++ == fIndex)
                {
                    fIndex++;
                    // A <param> is unwrapped to its <value>.
                    return item.LocalName == "param" ? Element(item, "value") : item;
                }
            return null;
        }

        /// <summary>The typed element of the next value; a &lt;value&gt; without one is a string.</summary>
        private XmlElement ReadTyped(string name)
        {
            var value = ReadValue(name);
            if (value == null)
                return null;
            // The first child element is taken as the type, whatever its name.
            var typed = Element(value, null);
            if (typed == null)
            {
                // XML-RPC treats a <value> holding bare text as a string. A detached <string>
                // element keeps callers uniform.
                typed = value.OwnerDocument.CreateElement("string");
                typed.InnerText = value.InnerText;
            }
            // <nil/> reads as null, the same as a missing value.
            return typed.LocalName == "nil" ? null : typed;
        }

        private string ReadText(string name)
        {
            var typed = ReadTyped(name);
            return typed == null ? null : typed.InnerText;
        }

        private static string Number(IFormattable value)
        {
            // Invariant culture keeps "." as the decimal separator and adds no grouping, whatever
            // the thread culture.
            return value.ToString(null, CultureInfo.InvariantCulture);
        }

        private static decimal ToDecimal(string text)
        {
            // NumberStyles.Float accepts surrounding whitespace, a sign, a decimal point and an
            // exponent, but no thousands separators.
            return Decimal.Parse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        private static double ToDouble(string text)
        {
            return Double.Parse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        private static bool ToBoolean(string text)
        {
            text = text.Trim();
            // Only "1" and "true" in any case are true; "0", "yes" and anything else read false.
            return text == "1" || String.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
        }

        private static string FromDateTime(DateTime value)
        {
            return value.ToString(DateTimeFormat, CultureInfo.InvariantCulture);
        }

        private static DateTime ToDateTime(string text)
        {
            return DateTime.ParseExact(text.Trim(), DateTimeFormats, CultureInfo.InvariantCulture, DateTimeStyles.None);
        }

        private static Enum ToEnum(XmlElement typed, Type type)
        {
            if (typed == null)
                return null;
            // A numeric value is taken as the underlying number; anything else is parsed as a name
            // or comma list, case-insensitively.
            if (typed.LocalName == "i4" || typed.LocalName == "int")
                return (Enum)Enum.ToObject(type, Int32.Parse(typed.InnerText.Trim(), CultureInfo.InvariantCulture));
            return (Enum)Enum.Parse(type, typed.InnerText.Trim(), true);
        }
        #endregion

        #region simple values
        public override void WriteAnsiString(string name, string value) { WriteNullable(name, "string", value); }
        public override void WriteWideString(string name, string value) { WriteNullable(name, "string", value); }
        public override void WriteUtf8String(string name, string value) { WriteNullable(name, "string", value); }
        public override string ReadAnsiString(string name) { return ReadText(name); }
        public override string ReadWideString(string name) { return ReadText(name); }
        public override string ReadUtf8String(string name) { return ReadText(name); }

        private void WriteNil(string name)
        {
            WriteValue(name, "nil", null);
        }

        private void WriteNullable(string name, string type, string text)
        {
            if (text == null)
                WriteNil(name);
            else
                WriteValue(name, type, text);
        }

        public override void WriteInt32(string name, int value) { WriteValue(name, "i4", Number(value)); }
        /// <summary>
        /// XML-RPC has no 64-bit or decimal type, so these go as strings. The readers parse the
        /// text whatever the element is called, so &lt;i8&gt;, &lt;i4&gt; and &lt;string&gt; all
        /// read.
        /// </summary>
        public override void WriteInt64(string name, long value) { WriteValue(name, "string", Number(value)); }
        /// <summary>
        /// "R" writes text that parses back to the same double.
        /// </summary>
        public override void WriteDouble(string name, double value) { WriteValue(name, "double", value.ToString("R", CultureInfo.InvariantCulture)); }
        public override void WriteDecimal(string name, decimal value) { WriteValue(name, "string", Number(value)); }
        public override void WriteCurrency(string name, decimal value) { WriteDecimal(name, value); }
        /// <summary>
        /// XML-RPC booleans are "1" and "0".
        /// </summary>
        public override void WriteBoolean(string name, bool value) { WriteValue(name, "boolean", value ? "1" : "0"); }
        public override void WriteGuid(string name, Guid value) { WriteValue(name, "string", value.ToString("B").ToUpperInvariant()); }
        public override void WriteDateTime(string name, DateTime value) { WriteValue(name, "dateTime.iso8601", FromDateTime(value)); }

        /// <summary>
        /// Integers are parsed through decimal, so "3.0" or "1e3" also read. Decimal.ToInt32 drops
        /// the fraction toward zero ("2.9" gives 2, "-2.9" gives -2) and throws OverflowException
        /// out of range.
        /// </summary>
        public override int ReadInt32(string name) { var s = ReadText(name); return s == null ? 0 : Decimal.ToInt32(ToDecimal(s)); }
        public override long ReadInt64(string name) { var s = ReadText(name); return s == null ? 0 : Decimal.ToInt64(ToDecimal(s)); }
        public override double ReadDouble(string name) { var s = ReadText(name); return s == null ? 0 : ToDouble(s); }
        public override decimal ReadDecimal(string name) { var s = ReadText(name); return s == null ? 0 : ToDecimal(s); }
        public override decimal ReadCurrency(string name) { return ReadDecimal(name); }
        public override bool ReadBoolean(string name) { var s = ReadText(name); return s != null && ToBoolean(s); }
        public override Guid ReadGuid(string name) { var s = ReadText(name); return s == null ? Guid.Empty : new Guid(s.Trim()); }
        /// <summary>
        /// Missing or nil values read as 0, false, Guid.Empty or DateTime.MinValue.
        /// </summary>
        public override DateTime ReadDateTime(string name) { var s = ReadText(name); return s == null ? DateTime.MinValue : ToDateTime(s); }

        public override void WriteNullableInt32(string name, int? value) { if (value.HasValue) WriteInt32(name, value.Value); else WriteNil(name); }
        public override void WriteNullableInt64(string name, long? value) { if (value.HasValue) WriteInt64(name, value.Value); else WriteNil(name); }
        public override void WriteNullableDouble(string name, double? value) { if (value.HasValue) WriteDouble(name, value.Value); else WriteNil(name); }
        public override void WriteNullableDecimal(string name, decimal? value) { if (value.HasValue) WriteDecimal(name, value.Value); else WriteNil(name); }
        public override void WriteNullableCurrency(string name, decimal? value) { WriteNullableDecimal(name, value); }
        public override void WriteNullableBoolean(string name, bool? value) { if (value.HasValue) WriteBoolean(name, value.Value); else WriteNil(name); }
        public override void WriteNullableGuid(string name, Guid? value) { if (value.HasValue) WriteGuid(name, value.Value); else WriteNil(name); }
        public override void WriteNullableDateTime(string name, DateTime? value) { if (value.HasValue) WriteDateTime(name, value.Value); else WriteNil(name); }

        public override int? ReadNullableInt32(string name) { var s = ReadText(name); return s == null ? (int?)null : Decimal.ToInt32(ToDecimal(s)); }
        public override long? ReadNullableInt64(string name) { var s = ReadText(name); return s == null ? (long?)null : Decimal.ToInt64(ToDecimal(s)); }
        public override double? ReadNullableDouble(string name) { var s = ReadText(name); return s == null ? (double?)null : ToDouble(s); }
        public override decimal? ReadNullableDecimal(string name) { var s = ReadText(name); return s == null ? (decimal?)null : ToDecimal(s); }
        public override decimal? ReadNullableCurrency(string name) { return ReadNullableDecimal(name); }
        public override bool? ReadNullableBoolean(string name) { var s = ReadText(name); return s == null ? (bool?)null : ToBoolean(s); }
        public override Guid? ReadNullableGuid(string name) { var s = ReadText(name); return s == null ? (Guid?)null : new Guid(s.Trim()); }
        public override DateTime? ReadNullableDateTime(string name) { var s = ReadText(name); return s == null ? (DateTime?)null : ToDateTime(s); }

        public override void WriteEnum(string name, Enum value) { WriteValue(name, "string", value.ToString()); }
        public override void WriteNullableEnum(string name, Enum value) { WriteNullable(name, "string", value == null ? null : value.ToString()); }
        /// <summary>
        /// Missing or nil gives the enum's value 0.
        /// </summary>
        public override Enum ReadEnum(string name, Type type) { return ToEnum(ReadTyped(name), type) ?? (Enum)Enum.ToObject(type, 0); }
        /// <summary>
        /// Nullable&lt;T&gt; is unwrapped because Enum.Parse needs the enum type itself.
        /// </summary>
        public override Enum ReadNullableEnum(string name, Type type) { return ToEnum(ReadTyped(name), Nullable.GetUnderlyingType(type) ?? type); }

        /// <summary>
        /// XML travels as its markup in a string. ReadXml loads it into a new document, so the text
        /// must have a single root element.
        /// </summary>
        public override void WriteXml(string name, XmlNode value) { WriteNullable(name, "string", value == null ? null : value.OuterXml); }

        public override XmlNode ReadXml(string name)
        {
            var s = ReadText(name);
            if (s == null)
                return null;
            var document = new XmlDocument();
            document.LoadXml(s);
            return document.DocumentElement;
        }

        public override void WriteBinary(string name, Stream value)
        {
            WriteNullable(name, "base64", value == null ? null : Convert.ToBase64String(Helpers.StreamHelpers.StreamToBuffer(value, true)));
        }

        public override Binary ReadBinary(string name)
        {
            var s = ReadText(name);
            return s == null ? null : new Binary(Convert.FromBase64String(s));
        }
        #endregion

        #region variants, arrays and structs
        public override void WriteVariant(string name, object value)
        {
            // Short and byte widen to i4 and float to double, so they read back as int and double.
            // Long, decimal and Guid travel as strings and read back as string. byte[] is tested
            // before Array, so it goes as base64, not as an array.
            if (value == null || value is DBNull)
                WriteNil(name);
            else if (value is bool)
                WriteBoolean(name, (bool)value);
            else if (value is string)
                WriteUtf8String(name, (string)value);
            else if (value is int || value is short || value is byte)
                WriteInt32(name, Convert.ToInt32(value));
            else if (value is double || value is float)
                WriteDouble(name, Convert.ToDouble(value));
            else if (value is long)
                WriteInt64(name, (long)value);
            else if (value is decimal)
                WriteDecimal(name, (decimal)value);
            else if (value is Guid)
                WriteGuid(name, (Guid)value);
            else if (value is DateTime)
                WriteDateTime(name, (DateTime)value);
            else if (value is byte[])
                WriteValue(name, "base64", Convert.ToBase64String((byte[])value));
            else if (value is Stream)
                WriteBinary(name, (Stream)value);
            else if (value is Array)
                WriteArray(name, (Array)value, StreamingFormat.Variant);
            else
                throw new XmlRpcSerializationException(String.Format("Type '{0}' is not supported in a Variant", value.GetType().FullName));
        }

        public override object ReadVariant(string name)
        {
            var typed = ReadTyped(name);
            if (typed == null)
                return null;
            var text = typed.InnerText;
            switch (typed.LocalName)
            {
                case "i4":
                // i8 is accepted even though this serializer writes Int64 as a string.
                case "int": return Int32.Parse(text.Trim(), CultureInfo.InvariantCulture);
                case "i8": return Int64.Parse(text.Trim(), CultureInfo.InvariantCulture);
                case "boolean": return ToBoolean(text);
                case "double": return ToDouble(text);
                case "string": return text;
                case "dateTime.iso8601": return ToDateTime(text);
                case "base64": return Convert.FromBase64String(text);
                case "array":
                    // An <array> without <data> is given an empty one, so it reads as zero-length.
                    var data = Element(typed, "data") ?? Add(typed, "data");
                    var result = new object[Count(data)];
                    Push(data);
                    try
                    {
                        for (int i = 0; i < result.Length; i++)
                            result[i] = ReadVariant(null);
                    }
                    finally
                    {
                        Pop();
                    }
                    return result;
            }
            // <struct> and any other type throw.
            throw new XmlRpcSerializationException(String.Format("An XML-RPC <{0}> value cannot be read as a Variant", typed.LocalName));
        }

        /// <summary>The &lt;data&gt; of a new array value, or null after writing nil for a null list.</summary>
        private XmlElement AddArray(string name, object value)
        {
            if (value == null)
            {
                WriteNil(name);
                return null;
            }
            // The caller pushes the returned <data> so items land inside it.
            return Add(Add(AddValue(name), "array"), "data");
        }

        /// <summary>The &lt;data&gt; of the next array value, or null for nil or a missing value.</summary>
        private XmlElement ReadArrayData(string name)
        {
            var typed = ReadTyped(name);
            if (typed == null)
                return null;
            // Any other type throws, including a bare-text value, which reads as <string>.
            if (typed.LocalName != "array")
                throw new XmlRpcSerializationException(String.Format("XML-RPC <array> expected for '{0}', found <{1}>", name, typed.LocalName));
            return Element(typed, "data") ?? Add(typed, "data");
        }

        private static int Count(XmlElement data)
        {
            var count = 0;
            // Only <value> children count toward the length.
            foreach (var item in Elements(data, "value"))
                count++;
            return count;
        }

        public override void WriteArray(string name, Array value, StreamingFormat format)
        {
            var data = AddArray(name, value);
            if (data == null)
                return;
            Push(data);
            try
            {
                // Items are written with the declared element type, not their runtime types.
                var elementType = value.GetType().GetElementType();
                for (int i = 0; i < value.Length; i++)
                    Write(null, value.GetValue(i), elementType, format);
            }
            finally
            {
                Pop();
            }
        }

        public override Array ReadArray(string name, Type type, StreamingFormat format)
        {
            var data = ReadArrayData(name);
            if (data == null)
                return null;
            var elementType = type.GetElementType();
            var result = Array.CreateInstance(elementType, Count(data));
            Push(data);
            try
            {
                for (int i = 0; i < result.Length; i++)
                    result.SetValue(Read(null, elementType, format), i);
            }
            finally
            {
                Pop();
            }
            return result;
        }

        public override void WriteGenericArray(string name, IList value, StreamingFormat format)
        {
            var data = AddArray(name, value);
            if (data == null)
                return;
            Push(data);
            try
            {
                foreach (var item in value)
                    Write(null, item, item == null ? null : item.GetType(), format);
            }
            finally
            {
                Pop();
            }
        }

        public override IList ReadGenericArray(string name, Type type, StreamingFormat format)
        {
            var data = ReadArrayData(name);
            if (data == null)
                return null;
            // type must have a public parameterless constructor.
            var result = (IList)Activator.CreateInstance(type);
            var elementType = TypeHelpers.GetBaseGenericArgument(type);
            var count = Count(data);
            Push(data);
            try
            {
                for (int i = 0; i < count; i++)
                    result.Add(Read(null, elementType, format));
            }
            finally
            {
                Pop();
            }
            return result;
        }

        /// <summary>A new &lt;struct&gt; value made current, or nil for null (then false).</summary>
        private bool BeginWriteStruct(string name, object value)
        {
            if (value == null)
            {
                WriteNil(name);
                return false;
            }
            // The struct becomes the container, so members are written by name until the matching
            // Pop.
            Push(Add(AddValue(name), "struct"));
            return true;
        }

        /// <summary>The next &lt;struct&gt; value made current; false for nil or a missing value.</summary>
        private bool BeginReadStruct(string name)
        {
            var typed = ReadTyped(name);
            if (typed == null)
                return false;
            if (typed.LocalName != "struct")
                throw new XmlRpcSerializationException(String.Format("XML-RPC <struct> expected for '{0}', found <{1}>", name, typed.LocalName));
            Push(typed);
            return true;
        }

        public override void WriteCustomEnum(string name, ICustomEnum value)
        {
            if (!BeginWriteStruct(name, value))
                return;
            // Type and value go as two string members of the struct.
            WriteValue("type", "string", value.TypeName);
            WriteValue("value", "string", value.StringValue);
            Pop();
        }

        public override ICustomEnum ReadCustomEnum(string name)
        {
            if (!BeginReadStruct(name))
                return null;
            try
            {
                var result = (ICustomEnum)TypeManager.CreateInstance(ReadText("type"));
                result.StringValue = ReadText("value");
                return result;
            }
            finally
            {
                Pop();
            }
        }

        protected override void BeginWriteObject(string name, object value)
        {
            BeginWriteStruct(name, value);
        }

        protected override void EndWriteObject()
        {
            Pop();
        }

        /// <summary>ReadObject ends every read with EndReadObject, so nil keeps the current container on the stack.</summary>
        protected override object BeginReadObject(string name, Type type)
        {
            if (BeginReadStruct(name))
                return Activator.CreateInstance(type);
            Push(fContainer);
            return null;
        }

        protected override void EndReadObject()
        {
            Pop();
        }

        protected override bool BeginWriteComplex(string name, ComplexType value)
        {
            return BeginWriteStruct(name, value);
        }

        protected override void EndWriteComplex(ComplexType value)
        {
            Pop();
        }

        protected override bool BeginReadComplex(string name, Type type, out ComplexType value)
        {
            // A false result pushes nothing; a true one leaves the struct current until
            // EndReadComplex pops it.
            value = BeginReadStruct(name) ? (ComplexType)Activator.CreateInstance(type) : null;
            return value != null;
        }

        protected override void EndReadComplex()
        {
            Pop();
        }
        #endregion
    }
}
