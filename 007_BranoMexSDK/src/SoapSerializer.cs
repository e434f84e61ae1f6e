namespace BranoMex.SDK
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;
    using BranoMex.SDK.Exceptions;
    using BranoMex.SDK.Helpers;
    using BranoMex.SDK.Types;

    /// <summary>
    /// The serializer of SoapMessage: every value is an element under the message's
    /// CurrentElement, found by name (array items, which have none, in order); null is xsi:nil.
    /// In SoapMode Auto (RPC/encoded) each value carries its xsi:type and arrays are SOAP-ENC
    /// arrays; DocumentLiteral writes plain elements, typing only variants.
    /// </summary>
    public class SoapSerializer : Serializer
    {
        private const string ITEM = "item";

        private readonly SoapMessage fMessage;
        /// <summary>
        /// Each entry saves the element and read cursor from before a Push. Pop restores both, so
        /// after a nested array or complex value, unnamed reads resume at the next sibling of the
        /// outer level.
        /// </summary>
        private readonly Stack<KeyValuePair<XmlElement, XmlNode>> fStack = new Stack<KeyValuePair<XmlElement, XmlNode>>();
        /// <summary>
        /// This is the next child of CurrentElement for an unnamed read; named reads never move it.
        /// </summary>
        private XmlNode fNext;

        public SoapSerializer(SoapMessage message)
        {
            fMessage = message;
            // Unnamed reads start at the first child of the message's current element; with no
            // current element there is nothing to read.
            fNext = message.CurrentElement == null ? null : message.CurrentElement.FirstChild;
        }

        public override void WriteToStream(Stream stream)
        {
            fMessage.WriteToStream(stream);
        }

        public override void ReadFromStream(Stream stream)
        {
            fMessage.ReadFromStream(stream);
        }

        #region nodes
        private bool Typed
        {
            // Only SoapMode.Auto (RPC/encoded) puts xsi:type on scalars, complex values and
            // arrays.
            get { return fMessage.SoapMode == SoapMode.Auto; }
        }

        private void Push(XmlElement element)
        {
            fStack.Push(new KeyValuePair<XmlElement, XmlNode>(fMessage.CurrentElement, fNext));
            fMessage.CurrentElement = element;
            fNext = element.FirstChild;
        }

        private void Pop()
        {
            var saved = fStack.Pop();
            fMessage.CurrentElement = saved.Key;
            fNext = saved.Value;
        }

        /// <summary>Adds the element of a value; xsi:type is written when xsdType is given, xsi:nil when text is null.</summary>
        private XmlElement AddElement(string name, string xsdType, string text)
        {
            // Array items and other unnamed values become <item> elements; an empty name counts as
            // none.
            var element = fMessage.Document.CreateElement(String.IsNullOrEmpty(name) ? ITEM : name);
            fMessage.CurrentElement.AppendChild(element);
            // A null text always gives an untyped nil element, even when xsdType is given.
            if (text == null)
                SoapMessage.SetAttribute(element, "xsi", "nil", SoapMessage.XSI_NS, "true");
            else
            {
                if (xsdType != null)
                    SoapMessage.SetAttribute(element, "xsi", "type", SoapMessage.XSI_NS, xsdType);
                // Containers pass String.Empty, so their element is not nil and children can be
                // appended after.
                element.InnerText = text;
            }
            return element;
        }

        /// <summary>A scalar: typed in Auto mode only.</summary>
        private void AddValue(string name, string xsdType, string text)
        {
            AddElement(name, Typed ? xsdType : null, text);
        }

        private XmlElement ReadNode(string name)
        {
            if (name == null)
            {
                // Unnamed reads take the next element at the cursor, skipping text, whitespace and
                // comment nodes. Once the children run out the result is null, which callers read
                // as nil.
                while (fNext != null && fNext.NodeType != XmlNodeType.Element)
                    fNext = fNext.NextSibling;
                var item = (XmlElement)fNext;
                if (fNext != null)
                    fNext = fNext.NextSibling;
                return item;
            }
            // Named reads search all children of the current element regardless of the cursor, so
            // order does not matter. An exact match wins, else the first case-insensitive one:
            // "Name" finds <name> when no <Name> exists.
            var current = fMessage.CurrentElement;
            if (current == null)
                return null;
            XmlElement caseless = null;
            for (var node = current.FirstChild; node != null; node = node.NextSibling)
            {
                var element = node as XmlElement;
                if (element == null)
                    continue;
                if (element.LocalName == name)
                    return element;
                if (caseless == null && String.Equals(element.LocalName, name, StringComparison.OrdinalIgnoreCase))
                    caseless = element;
            }
            return caseless;
        }

        private static bool IsNil(XmlElement element)
        {
            // A missing element reads as nil, so absent fields come back as their defaults.
            if (element == null)
                return true;
            var nil = element.GetAttribute("nil", SoapMessage.XSI_NS);
            // xsd:boolean allows both "true" and "1"; any other spelling, such as "True", is not
            // nil.
            return nil == "true" || nil == "1";
        }

        private static string Text(XmlElement element)
        {
            return IsNil(element) ? null : element.InnerText;
        }

        private static int CountElements(XmlElement element)
        {
            var count = 0;
            for (var node = element.FirstChild; node != null; node = node.NextSibling)
                if (node.NodeType == XmlNodeType.Element)
                    count++;
            return count;
        }

        /// <summary>The xsi:type of a declared type: an XML Schema type, else the type's name in the method's namespace.</summary>
        private static string XsdTypeName(Type type)
        {
            // Nullable<T> maps like T, so int? declares xsd:int.
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(int)) return "xsd:int";
            if (type == typeof(long)) return "xsd:long";
            if (type == typeof(double)) return "xsd:double";
            if (type == typeof(decimal)) return "xsd:decimal";
            if (type == typeof(bool)) return "xsd:boolean";
            if (type == typeof(DateTime)) return "xsd:dateTime";
            // Guid declares xsd:string because WriteGuid writes its text form.
            if (type == typeof(string) || type == typeof(Guid)) return "xsd:string";
            if (type == typeof(Binary)) return "xsd:base64Binary";
            if (type == typeof(object) || typeof(XmlNode).IsAssignableFrom(type)) return "xsd:anyType";
            if (type.IsArray) return "SOAP-ENC:Array";
            // Everything else, such as a complex type or an enum, is named METHOD_PREFIX + ":" +
            // its type name.
            return SoapMessage.METHOD_PREFIX + ":" + TypeHelpers.GetTypeName(type);
        }

        private XmlElement BeginArray(string name, Type itemType, int length)
        {
            // Typed arrays are SOAP-ENC arrays whose arrayType gives item type and length: an
            // int[] of 3 gives "xsd:int[3]". DocumentLiteral writes a plain element. The caller
            // owns the matching Pop.
            var element = AddElement(name, Typed ? "SOAP-ENC:Array" : null, String.Empty);
            if (Typed)
                SoapMessage.SetAttribute(element, "SOAP-ENC", "arrayType", SoapMessage.SOAP_ENC_NS, XsdTypeName(itemType) + "[" + length + "]");
            Push(element);
            return element;
        }
        #endregion

        #region simple values
        public override void WriteAnsiString(string name, string value) { AddValue(name, "xsd:string", value); }
        public override void WriteWideString(string name, string value) { AddValue(name, "xsd:string", value); }
        public override void WriteUtf8String(string name, string value) { AddValue(name, "xsd:string", value); }
        public override string ReadAnsiString(string name) { return Text(ReadNode(name)); }
        public override string ReadWideString(string name) { return Text(ReadNode(name)); }
        public override string ReadUtf8String(string name) { return Text(ReadNode(name)); }

        public override void WriteInt32(string name, int value) { AddValue(name, "xsd:int", XmlConvert.ToString(value)); }
        public override void WriteInt64(string name, long value) { AddValue(name, "xsd:long", XmlConvert.ToString(value)); }
        public override void WriteDouble(string name, double value) { AddValue(name, "xsd:double", XmlConvert.ToString(value)); }
        public override void WriteDecimal(string name, decimal value) { AddValue(name, "xsd:decimal", XmlConvert.ToString(value)); }
        public override void WriteCurrency(string name, decimal value) { WriteDecimal(name, value); }
        public override void WriteBoolean(string name, bool value) { AddValue(name, "xsd:boolean", XmlConvert.ToString(value)); }
        /// <summary>
        /// This is the braced form in upper case, the same text WriteVariant writes; new Guid
        /// parses it back.
        /// </summary>
        public override void WriteGuid(string name, Guid value) { AddValue(name, "xsd:string", value.ToString("B").ToUpperInvariant()); }
        public override void WriteDateTime(string name, DateTime value) { AddValue(name, "xsd:dateTime", DateTimeConverter.ConvertToString(value)); }

        /// <summary>
        /// Missing or nil values read as 0, false, Guid.Empty or DateTime.MinValue.
        /// </summary>
        public override int ReadInt32(string name) { var s = Text(ReadNode(name)); return s == null ? 0 : XmlConvert.ToInt32(s); }
        public override long ReadInt64(string name) { var s = Text(ReadNode(name)); return s == null ? 0 : XmlConvert.ToInt64(s); }
        public override double ReadDouble(string name) { var s = Text(ReadNode(name)); return s == null ? 0 : XmlConvert.ToDouble(s); }
        public override decimal ReadDecimal(string name) { var s = Text(ReadNode(name)); return s == null ? 0 : XmlConvert.ToDecimal(s); }
        public override decimal ReadCurrency(string name) { return ReadDecimal(name); }
        public override bool ReadBoolean(string name) { var s = Text(ReadNode(name)); return s != null && XmlConvert.ToBoolean(s); }
        public override Guid ReadGuid(string name) { var s = Text(ReadNode(name)); return s == null ? Guid.Empty : new Guid(s); }
        public override DateTime ReadDateTime(string name) { var s = Text(ReadNode(name)); return s == null ? DateTime.MinValue : DateTimeConverter.ConvertToDateTime(s); }

        /// <summary>
        /// Nulls are untyped nil elements in both modes.
        /// </summary>
        public override void WriteNullableInt32(string name, int? value) { if (value.HasValue) WriteInt32(name, value.Value); else AddElement(name, null, null); }
        public override void WriteNullableInt64(string name, long? value) { if (value.HasValue) WriteInt64(name, value.Value); else AddElement(name, null, null); }
        public override void WriteNullableDouble(string name, double? value) { if (value.HasValue) WriteDouble(name, value.Value); else AddElement(name, null, null); }
        public override void WriteNullableDecimal(string name, decimal? value) { if (value.HasValue) WriteDecimal(name, value.Value); else AddElement(name, null, null); }
        public override void WriteNullableCurrency(string name, decimal? value) { WriteNullableDecimal(name, value); }
        public override void WriteNullableBoolean(string name, bool? value) { if (value.HasValue) WriteBoolean(name, value.Value); else AddElement(name, null, null); }
        public override void WriteNullableGuid(string name, Guid? value) { if (value.HasValue) WriteGuid(name, value.Value); else AddElement(name, null, null); }
        public override void WriteNullableDateTime(string name, DateTime? value) { if (value.HasValue) WriteDateTime(name, value.Value); else AddElement(name, null, null); }

        public override int? ReadNullableInt32(string name) { var s = Text(ReadNode(name)); return s == null ? (int?)null : XmlConvert.ToInt32(s); }
        public override long? ReadNullableInt64(string name) { var s = Text(ReadNode(name)); return s == null ? (long?)null : XmlConvert.ToInt64(s); }
        public override double? ReadNullableDouble(string name) { var s = Text(ReadNode(name)); return s == null ? (double?)null : XmlConvert.ToDouble(s); }
        public override decimal? ReadNullableDecimal(string name) { var s = Text(ReadNode(name)); return s == null ? (decimal?)null : XmlConvert.ToDecimal(s); }
        public override decimal? ReadNullableCurrency(string name) { return ReadNullableDecimal(name); }
        public override bool? ReadNullableBoolean(string name) { var s = Text(ReadNode(name)); return s == null ? (bool?)null : XmlConvert.ToBoolean(s); }
        public override Guid? ReadNullableGuid(string name) { var s = Text(ReadNode(name)); return s == null ? (Guid?)null : new Guid(s); }
        public override DateTime? ReadNullableDateTime(string name) { var s = Text(ReadNode(name)); return s == null ? (DateTime?)null : DateTimeConverter.ConvertToDateTime(s); }

        /// <summary>
        /// The text is the enum's name, a comma list for combined flags, typed with the enum's name
        /// in the method namespace.
        /// </summary>
        public override void WriteEnum(string name, Enum value) { AddValue(name, XsdTypeName(value.GetType()), value.ToString()); }
        public override void WriteNullableEnum(string name, Enum value) { if (value != null) WriteEnum(name, value); else AddElement(name, null, null); }

        public override Enum ReadEnum(string name, Type type)
        {
            var s = Text(ReadNode(name));
            // The parse is case-insensitive; nil gives the value 0 even when the enum defines no
            // such member.
            return (Enum)(s == null ? Enum.ToObject(type, 0) : Enum.Parse(type, s, true));
        }

        public override Enum ReadNullableEnum(string name, Type type)
        {
            var s = Text(ReadNode(name));
            // The declared type may be Nullable<T>, which Enum.Parse does not accept, so it is
            // unwrapped.
            return s == null ? null : (Enum)Enum.Parse(Nullable.GetUnderlyingType(type) ?? type, s, true);
        }

        /// <summary>The XML itself is the element's content.</summary>
        public override void WriteXml(string name, XmlNode value)
        {
            // A document node cannot be imported as a child, so its root element is used instead.
            var document = value as XmlDocument;
            if (document != null)
                value = document.DocumentElement;
            // String.Empty keeps a non-null value from being nil. The deep copy is imported
            // because nodes of another document cannot be appended directly.
            var element = AddElement(name, null, value == null ? null : String.Empty);
            if (value != null)
                element.AppendChild(fMessage.Document.ImportNode(value, true));
        }

        public override XmlNode ReadXml(string name)
        {
            var element = ReadNode(name);
            if (IsNil(element))
                return null;
            // Only the first child element is returned, copied into a new document so it is
            // detached from the message. Text content is ignored, and a value without an element
            // gives null.
            for (var node = element.FirstChild; node != null; node = node.NextSibling)
            {
                if (node.NodeType != XmlNodeType.Element)
                    continue;
                var document = new XmlDocument();
                document.AppendChild(document.ImportNode(node, true));
                return document.DocumentElement;
            }
            return null;
        }

        public override void WriteBinary(string name, Stream value)
        {
            AddValue(name, "xsd:base64Binary", value == null ? null : Convert.ToBase64String(StreamHelpers.StreamToBuffer(value, true)));
        }

        public override Binary ReadBinary(string name)
        {
            var s = Text(ReadNode(name));
            return s == null ? null : new Binary(Convert.FromBase64String(s));
        }
        #endregion

        #region variants, arrays and objects
        /// <summary>A variant always carries its xsi:type (xsd:anyType in both modes); arrays become SOAP-ENC arrays of variants.</summary>
        public override void WriteVariant(string name, object value)
        {
            // DBNull is written as nil, like null.
            if (value == null || value is DBNull)
            {
                AddElement(name, null, null);
                return;
            }
            var array = value as Array;
            // byte[] is excluded so it goes out as base64, not as an array of unsignedByte.
            if (array != null && !(value is byte[]))
            {
                // Variants are typed even in DocumentLiteral, since ReadVariant recovers the CLR
                // type from xsi:type alone. Items are written unnamed, so they become <item>
                // elements.
                var element = AddElement(name, "SOAP-ENC:Array", String.Empty);
                SoapMessage.SetAttribute(element, "SOAP-ENC", "arrayType", SoapMessage.SOAP_ENC_NS, "xsd:anyType[" + array.Length + "]");
                Push(element);
                // finally pops even when an item throws, so CurrentElement and the cursor do not
                // stay inside the array.
                try
                {
                    foreach (var item in array)
                        WriteVariant(null, item);
                }
                finally
                {
                    Pop();
                }
                return;
            }
            // Short, byte and float keep their own xsd types so ReadVariant returns the same CLR
            // type. Guid and Stream do not round-trip: they read back as string and byte[].
            if (value is bool) AddElement(name, "xsd:boolean", XmlConvert.ToString((bool)value));
            else if (value is string) AddElement(name, "xsd:string", (string)value);
            else if (value is DateTime) AddElement(name, "xsd:dateTime", DateTimeConverter.ConvertToString((DateTime)value));
            else if (value is Guid) AddElement(name, "xsd:string", ((Guid)value).ToString("B").ToUpperInvariant());
            else if (value is byte[]) AddElement(name, "xsd:base64Binary", Convert.ToBase64String((byte[])value));
            else if (value is Stream) AddElement(name, "xsd:base64Binary", Convert.ToBase64String(StreamHelpers.StreamToBuffer((Stream)value, true)));
            else if (value is int) AddElement(name, "xsd:int", XmlConvert.ToString((int)value));
            else if (value is long) AddElement(name, "xsd:long", XmlConvert.ToString((long)value));
            else if (value is short) AddElement(name, "xsd:short", XmlConvert.ToString((short)value));
            else if (value is byte) AddElement(name, "xsd:unsignedByte", XmlConvert.ToString((byte)value));
            else if (value is decimal) AddElement(name, "xsd:decimal", XmlConvert.ToString((decimal)value));
            else if (value is double) AddElement(name, "xsd:double", XmlConvert.ToString((double)value));
            else if (value is float) AddElement(name, "xsd:float", XmlConvert.ToString((float)value));
            else
                throw new SerializerException(String.Format("Type '{0}' is not supported in a Variant", value.GetType().FullName));
        }

        public override object ReadVariant(string name)
        {
            var element = ReadNode(name);
            if (IsNil(element))
                return null;
            // A missing attribute is the empty string, which falls through to the text.
            var type = element.GetAttribute("type", SoapMessage.XSI_NS);
            var text = element.InnerText;
            // The prefix is stripped: "xsd:int" gives "int" and "SOAP-ENC:Array" gives "Array".
            // With no colon, IndexOf gives -1 and the whole value is kept.
            switch (type.Substring(type.IndexOf(':') + 1))
            {
                case "boolean": return XmlConvert.ToBoolean(text);
                case "dateTime": return DateTimeConverter.ConvertToDateTime(text);
                case "base64Binary": return Convert.FromBase64String(text);
                case "int": return XmlConvert.ToInt32(text);
                case "long": return XmlConvert.ToInt64(text);
                case "short": return XmlConvert.ToInt16(text);
                case "unsignedByte": return XmlConvert.ToByte(text);
                case "decimal": return XmlConvert.ToDecimal(text);
                case "double": return XmlConvert.ToDouble(text);
                case "float": return XmlConvert.ToSingle(text);
                case "Array":
                    // The length is the number of child elements, not the arrayType attribute.
                    var result = new object[CountElements(element)];
                    Push(element);
                    try
                    {
                        for (var i = 0; i < result.Length; i++)
                            result[i] = ReadVariant(null);
                    }
                    finally
                    {
                        Pop();
                    }
                    return result;
            }
            // xsd:string, anyType, a missing type and any unknown type all return the element
            // text.
            return text;
        }

        public override void WriteArray(string name, Array value, StreamingFormat format)
        {
            if (value == null)
            {
                AddElement(name, null, null);
                return;
            }
            // Items are written with the declared element type, not their runtime types.
            var elementType = value.GetType().GetElementType();
            BeginArray(name, elementType, value.Length);
            try
            {
                for (var i = 0; i < value.Length; i++)
                    Write(null, value.GetValue(i), elementType, format);
            }
            finally
            {
                Pop();
            }
        }

        public override Array ReadArray(string name, Type type, StreamingFormat format)
        {
            var element = ReadNode(name);
            if (IsNil(element))
                return null;
            var elementType = type.GetElementType();
            // The length comes from the child elements present, whatever arrayType says.
            var result = Array.CreateInstance(elementType, CountElements(element));
            Push(element);
            try
            {
                for (var i = 0; i < result.Length; i++)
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
            if (value == null)
            {
                AddElement(name, null, null);
                return;
            }
            // arrayType names the list's generic argument, while each item is written with its own
            // runtime type. Null items pass a null type.
            BeginArray(name, TypeHelpers.GetBaseGenericArgument(value.GetType()), value.Count);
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
            var element = ReadNode(name);
            if (IsNil(element))
                return null;
            // type must have a public parameterless constructor.
            var result = (IList)Activator.CreateInstance(type);
            var elementType = TypeHelpers.GetBaseGenericArgument(type);
            var count = CountElements(element);
            Push(element);
            try
            {
                for (var i = 0; i < count; i++)
                    result.Add(Read(null, elementType, format));
            }
            finally
            {
                Pop();
            }
            return result;
        }

        public override void WriteCustomEnum(string name, ICustomEnum value)
        {
            if (value == null)
            {
                AddElement(name, null, null);
                return;
            }
            // Custom enums are plain elements with <type> and <value> children in both modes.
            Push(AddElement(name, null, String.Empty));
            try
            {
                AddElement("type", null, value.TypeName);
                AddElement("value", null, value.StringValue);
            }
            finally
            {
                Pop();
            }
        }

        public override ICustomEnum ReadCustomEnum(string name)
        {
            var element = ReadNode(name);
            if (IsNil(element))
                return null;
            Push(element);
            try
            {
                // The instance is created from the <type> text before the value is assigned.
                var result = (ICustomEnum)TypeManager.CreateInstance(Text(ReadNode("type")));
                result.StringValue = Text(ReadNode("value"));
                return result;
            }
            finally
            {
                Pop();
            }
        }

        /// <summary>An object's fields go into the current element itself; only null is written as a value.</summary>
        protected override void BeginWriteObject(string name, object value)
        {
            // A non-null object adds no element: its fields land beside the other values of the
            // current element. That is why neither End method pops anything.
            if (value == null)
                AddElement(name, null, null);
        }

        protected override void EndWriteObject()
        {
        }

        protected override object BeginReadObject(string name, Type type)
        {
            // No element is read; the fields are then found by name in the current element.
            return Activator.CreateInstance(type);
        }

        protected override void EndReadObject()
        {
        }

        protected override bool BeginWriteComplex(string name, ComplexType value)
        {
            if (value == null)
            {
                AddElement(name, null, null);
                return false;
            }
            // In Auto mode the element is typed with the type's name in the method namespace.
            // EndWriteComplex pops what is pushed here.
            Push(AddElement(name, Typed ? XsdTypeName(value.GetType()) : null, String.Empty));
            return true;
        }

        protected override void EndWriteComplex(ComplexType value)
        {
            Pop();
        }

        protected override bool BeginReadComplex(string name, Type type, out ComplexType value)
        {
            value = null;
            var element = ReadNode(name);
            // A false result leaves value null and the stack untouched.
            if (IsNil(element))
                return false;
            value = (ComplexType)Activator.CreateInstance(type);
            Push(element);
            return true;
        }

        protected override void EndReadComplex()
        {
            Pop();
        }
        #endregion
    }
}
