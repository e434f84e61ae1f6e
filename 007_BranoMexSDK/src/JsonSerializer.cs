namespace BranoMex.SDK
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Xml;
    using BranoMex.SDK.Exceptions;
    using BranoMex.SDK.Json;
    using BranoMex.SDK.Types;

    /// <summary>
    /// The serializer of JsonMessage: writes into and reads from the message's CurrentObject,
    /// by name in objects and in order in arrays.
    /// </summary>
    public class JsonSerializer : Serializer
    {
        private readonly JsonMessage fMessage;
        /// <summary>
        /// One entry per open array or complex object: the enclosing CurrentObject and the index
        /// reached in it.
        /// </summary>
        private readonly Stack<KeyValuePair<JsonBaseObject, int>> fStack = new Stack<KeyValuePair<JsonBaseObject, int>>();
        private int fIndex;

        public JsonSerializer(JsonMessage message)
        {
            fMessage = message;
        }

        /// <summary>The value under key when node is an object and the value is a T; else null.</summary>
        public static T GetJsonNodeByKey<T>(JsonBaseObject node, string key) where T : JsonBaseObject
        {
            var obj = node as JsonObject;
            // Only an exact key match is found here, unlike ReadNode's case-insensitive fallback.
            return obj == null ? null : obj.FindTextItem(key) as T;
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
        private void Push(JsonBaseObject node)
        {
            // Saves the parent and its array read position so Pop can resume the parent exactly
            // where it was, e.g. at its third element.
            fStack.Push(new KeyValuePair<JsonBaseObject, int>(fMessage.CurrentObject, fIndex));
            fMessage.CurrentObject = node;
            // Reading a new array always starts at element 0.
            fIndex = 0;
        }

        private void Pop()
        {
            var saved = fStack.Pop();
            fMessage.CurrentObject = saved.Key;
            fIndex = saved.Value;
        }

        private void WriteNode(string name, JsonBaseObject value)
        {
            var current = fMessage.CurrentObject;
            if (current == null)
            {
                // A response without WrapResult carries its one result as "result" itself.
                fMessage.RootObject.AddOrReplaceTextItem("result", value);
                fMessage.ContainsData = true;
                return;
            }
            var array = current as JsonArray;
            if (array != null)
                array.Add(value);
            else
                ((JsonObject)current).AddOrReplaceTextItem(name ?? String.Empty, value);
        }

        private JsonBaseObject ReadNode(string name)
        {
            var current = fMessage.CurrentObject;
            // At the top level of a response without WrapResult the current object is the result
            // itself, so it is returned whatever the name is.
            if (fStack.Count == 0 && !fMessage.WrapResult && fMessage.MessageType == MessageType.Response)
                return current;
            var array = current as JsonArray;
            if (array != null)
                return fIndex < array.Count ? array[fIndex++] : null;
            var obj = current as JsonObject;
            if (obj == null)
                return null;
            var result = obj.FindTextItem(name ?? String.Empty);
            // The case-insensitive scan runs only after the exact lookup fails and only for a
            // non-null name; the first matching key in order wins.
            if (result == null && name != null)
            {
                for (int i = 0; i < obj.Count; i++)
                {
                    var key = obj.GetKey(i) as JsonString;
                    if (key != null && String.Equals(key.Value, name, StringComparison.OrdinalIgnoreCase))
                        return obj.GetValue(i);
                }
            }
            return result;
        }

        private static bool IsNull(JsonBaseObject node)
        {
            return node == null || node.Type == JsonObjectType.Null;
        }

        private static string AsText(JsonBaseObject node)
        {
            if (IsNull(node))
                return null;
            var s = node as JsonString;
            return s != null ? s.Value : node.ToString();
        }

        private static JsonNumber AsNumber(JsonBaseObject node)
        {
            var number = node as JsonNumber;
            if (number != null)
                return number;
            var s = node as JsonString;
            if (s != null)
                return new JsonNumber(Decimal.Parse(s.Value, NumberStyles.Float, CultureInfo.InvariantCulture));
            throw new SerializerException("JSON number expected, found " + (node == null ? "nothing" : node.Type.ToString()));
        }

        private static bool AsBoolean(JsonBaseObject node)
        {
            // A missing value reads as false.
            if (node == null)
                return false;
            switch (node.Type)
            {
                case JsonObjectType.True: return true;
                case JsonObjectType.False:
                case JsonObjectType.Null: return false;
                // Any non-zero number counts as true, e.g. 2 and -1.
                case JsonObjectType.Number: return ((JsonNumber)node).AsDecimal != 0;
                // Only "true" or "false", in any letter case, are accepted; other text throws.
                case JsonObjectType.String: return Boolean.Parse(((JsonString)node).Value);
            }
            throw new SerializerException("JSON boolean expected");
        }

        private static JsonBaseObject Text(string value)
        {
            return value == null ? (JsonBaseObject)new JsonNull() : new JsonString(value);
        }
        #endregion

        #region simple values
        public override void WriteAnsiString(string name, string value) { WriteNode(name, Text(value)); }
        public override void WriteWideString(string name, string value) { WriteNode(name, Text(value)); }
        public override void WriteUtf8String(string name, string value) { WriteNode(name, Text(value)); }
        public override string ReadAnsiString(string name) { return AsText(ReadNode(name)); }
        public override string ReadWideString(string name) { return AsText(ReadNode(name)); }
        public override string ReadUtf8String(string name) { return AsText(ReadNode(name)); }

        public override void WriteInt32(string name, int value) { WriteNode(name, new JsonNumber(value)); }
        public override void WriteInt64(string name, long value) { WriteNode(name, new JsonNumber(value)); }
        public override void WriteDouble(string name, double value) { WriteNode(name, new JsonNumber(value)); }
        public override void WriteDecimal(string name, decimal value) { WriteNode(name, new JsonNumber(value)); }
        public override void WriteCurrency(string name, decimal value) { WriteNode(name, new JsonNumber(value)); }
        public override void WriteBoolean(string name, bool value) { WriteNode(name, value ? (JsonBaseObject)new JsonTrue() : new JsonFalse()); }
        /// <summary>
        /// The "B" format in upper case gives the braced form, e.g. {0A1B2C3D-...}.
        /// </summary>
        public override void WriteGuid(string name, Guid value) { WriteNode(name, new JsonString(value.ToString("B").ToUpperInvariant())); }
        public override void WriteDateTime(string name, DateTime value) { WriteNode(name, new JsonString(DateTimeConverter.ConvertToString(value))); }

        /// <summary>
        /// Decimal.ToInt32 truncates toward zero, e.g. 2.9 → 2, and throws OverflowException
        /// outside the int range.
        /// </summary>
        public override int ReadInt32(string name) { var n = ReadNode(name); return IsNull(n) ? 0 : Decimal.ToInt32(AsNumber(n).AsDecimal); }
        public override long ReadInt64(string name) { var n = ReadNode(name); return IsNull(n) ? 0 : Decimal.ToInt64(AsNumber(n).AsDecimal); }
        public override double ReadDouble(string name) { var n = ReadNode(name); return IsNull(n) ? 0 : AsNumber(n).AsDouble; }
        public override decimal ReadDecimal(string name) { var n = ReadNode(name); return IsNull(n) ? 0 : AsNumber(n).AsDecimal; }
        public override decimal ReadCurrency(string name) { return ReadDecimal(name); }
        public override bool ReadBoolean(string name) { return AsBoolean(ReadNode(name)); }
        /// <summary>
        /// A missing or null value gives Guid.Empty, not an exception.
        /// </summary>
        public override Guid ReadGuid(string name) { var s = AsText(ReadNode(name)); return s == null ? Guid.Empty : new Guid(s); }
        /// <summary>
        /// A missing or null value gives DateTime.MinValue.
        /// </summary>
        public override DateTime ReadDateTime(string name) { var s = AsText(ReadNode(name)); return s == null ? DateTime.MinValue : DateTimeConverter.ConvertToDateTime(s); }

        public override void WriteNullableInt32(string name, int? value) { if (value.HasValue) WriteInt32(name, value.Value); else WriteNode(name, new JsonNull()); }
        public override void WriteNullableInt64(string name, long? value) { if (value.HasValue) WriteInt64(name, value.Value); else WriteNode(name, new JsonNull()); }
        public override void WriteNullableDouble(string name, double? value) { if (value.HasValue) WriteDouble(name, value.Value); else WriteNode(name, new JsonNull()); }
        public override void WriteNullableDecimal(string name, decimal? value) { if (value.HasValue) WriteDecimal(name, value.Value); else WriteNode(name, new JsonNull()); }
        public override void WriteNullableCurrency(string name, decimal? value) { WriteNullableDecimal(name, value); }
        public override void WriteNullableBoolean(string name, bool? value) { if (value.HasValue) WriteBoolean(name, value.Value); else WriteNode(name, new JsonNull()); }
        public override void WriteNullableGuid(string name, Guid? value) { if (value.HasValue) WriteGuid(name, value.Value); else WriteNode(name, new JsonNull()); }
        public override void WriteNullableDateTime(string name, DateTime? value) { if (value.HasValue) WriteDateTime(name, value.Value); else WriteNode(name, new JsonNull()); }

        public override int? ReadNullableInt32(string name) { var n = ReadNode(name); return IsNull(n) ? (int?)null : Decimal.ToInt32(AsNumber(n).AsDecimal); }
        public override long? ReadNullableInt64(string name) { var n = ReadNode(name); return IsNull(n) ? (long?)null : Decimal.ToInt64(AsNumber(n).AsDecimal); }
        public override double? ReadNullableDouble(string name) { var n = ReadNode(name); return IsNull(n) ? (double?)null : AsNumber(n).AsDouble; }
        public override decimal? ReadNullableDecimal(string name) { var n = ReadNode(name); return IsNull(n) ? (decimal?)null : AsNumber(n).AsDecimal; }
        public override decimal? ReadNullableCurrency(string name) { return ReadNullableDecimal(name); }
        public override bool? ReadNullableBoolean(string name) { var n = ReadNode(name); return IsNull(n) ? (bool?)null : AsBoolean(n); }
        public override Guid? ReadNullableGuid(string name) { var s = AsText(ReadNode(name)); return s == null ? (Guid?)null : new Guid(s); }
        public override DateTime? ReadNullableDateTime(string name) { var s = AsText(ReadNode(name)); return s == null ? (DateTime?)null : DateTimeConverter.ConvertToDateTime(s); }

        public override void WriteEnum(string name, Enum value) { WriteNode(name, new JsonString(value.ToString())); }
        public override void WriteNullableEnum(string name, Enum value) { WriteNode(name, value == null ? (JsonBaseObject)new JsonNull() : new JsonString(value.ToString())); }

        public override Enum ReadEnum(string name, Type type)
        {
            // A missing or null value gives the enum member with value 0.
            return ToEnum(ReadNode(name), type) ?? (Enum)Enum.ToObject(type, 0);
        }

        public override Enum ReadNullableEnum(string name, Type type)
        {
            // A Nullable<TEnum> type is unwrapped so Enum.ToObject and Enum.Parse get the enum
            // type itself.
            return ToEnum(ReadNode(name), Nullable.GetUnderlyingType(type) ?? type);
        }

        private static Enum ToEnum(JsonBaseObject node, Type type)
        {
            if (IsNull(node))
                return null;
            // A number is taken as the underlying value; text is parsed by member name, ignoring
            // case.
            if (node.Type == JsonObjectType.Number)
                return (Enum)Enum.ToObject(type, Decimal.ToInt32(((JsonNumber)node).AsDecimal));
            return (Enum)Enum.Parse(type, AsText(node), true);
        }

        public override void WriteXml(string name, XmlNode value) { WriteNode(name, Text(value == null ? null : value.OuterXml)); }

        public override XmlNode ReadXml(string name)
        {
            var s = AsText(ReadNode(name));
            if (s == null)
                return null;
            var document = new XmlDocument();
            // Malformed XML text makes LoadXml throw; only the document element is returned.
            document.LoadXml(s);
            return document.DocumentElement;
        }

        public override void WriteBinary(string name, Stream value)
        {
            WriteNode(name, value == null ? (JsonBaseObject)new JsonNull() : new JsonString(Convert.ToBase64String(Helpers.StreamHelpers.StreamToBuffer(value, true))));
        }

        public override Binary ReadBinary(string name)
        {
            var s = AsText(ReadNode(name));
            return s == null ? null : new Binary(Convert.FromBase64String(s));
        }
        #endregion

        #region variants, arrays and objects
        private static JsonBaseObject VariantToNode(object value)
        {
            // DBNull is written as JSON null like a null reference.
            if (value == null || value is DBNull)
                return new JsonNull();
            if (value is bool)
                return (bool)value ? (JsonBaseObject)new JsonTrue() : new JsonFalse();
            if (value is string)
                return new JsonString((string)value);
            if (value is DateTime)
                return new JsonString(DateTimeConverter.ConvertToString((DateTime)value));
            if (value is Guid)
                return new JsonString(((Guid)value).ToString("B").ToUpperInvariant());
            // byte[] must be checked before Array, or it would be written as an array of numbers
            // instead of base64.
            if (value is byte[])
                return new JsonString(Convert.ToBase64String((byte[])value));
            if (value is Stream)
                return new JsonString(Convert.ToBase64String(Helpers.StreamHelpers.StreamToBuffer((Stream)value, true)));
            if (value is Array)
            {
                var array = new JsonArray();
                foreach (var item in (Array)value)
                    array.Add(VariantToNode(item));
                return array;
            }
            if (value is int || value is long || value is short || value is byte || value is decimal || value is double || value is float)
                return new JsonNumber(value);
            throw new SerializerException(String.Format("Type '{0}' is not supported in a Variant", value.GetType().FullName));
        }

        private static object NodeToVariant(JsonBaseObject node)
        {
            if (IsNull(node))
                return null;
            switch (node.Type)
            {
                case JsonObjectType.True: return true;
                case JsonObjectType.False: return false;
                case JsonObjectType.String: return ((JsonString)node).Value;
                case JsonObjectType.Number:
                    // An integral decimal becomes int when it fits, else long, else double, e.g. 5
                    // → int, 3000000000 → long, 1.5 → double.
                    var value = ((JsonNumber)node).Value;
                    if (!(value is decimal))
                        return value;
                    var d = (decimal)value;
                    if (d == Decimal.Truncate(d))
                    {
                        if (d >= Int32.MinValue && d <= Int32.MaxValue)
                            return (int)d;
                        if (d >= Int64.MinValue && d <= Int64.MaxValue)
                            return (long)d;
                    }
                    return (double)d;
                case JsonObjectType.Array:
                    var array = (JsonArray)node;
                    var result = new object[array.Count];
                    for (int i = 0; i < array.Count; i++)
                        result[i] = NodeToVariant(array[i]);
                    return result;
            }
            // Objects and any other node types come back as their JSON text.
            return node.ToString();
        }

        public override void WriteVariant(string name, object value) { WriteNode(name, VariantToNode(value)); }
        public override object ReadVariant(string name) { return NodeToVariant(ReadNode(name)); }

        public override void WriteArray(string name, Array value, StreamingFormat format)
        {
            if (value == null)
            {
                WriteNode(name, new JsonNull());
                return;
            }
            var array = new JsonArray();
            // The array is attached to its parent before Push, so elements written afterwards land
            // inside it.
            WriteNode(name, array);
            Push(array);
            try
            {
                var elementType = value.GetType().GetElementType();
                for (int i = 0; i < value.Length; i++)
                    Write(null, value.GetValue(i), elementType, format);
            }
            finally
            {
                // The finally keeps the stack balanced when writing an element throws, so the
                // caller's level is restored.
                Pop();
            }
        }

        public override Array ReadArray(string name, Type type, StreamingFormat format)
        {
            var array = ReadNode(name) as JsonArray;
            if (array == null)
                return null;
            var elementType = type.GetElementType();
            // The result length is taken from the JSON element count, not from any length the
            // caller expects.
            var result = Array.CreateInstance(elementType, array.Count);
            Push(array);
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
            if (value == null)
            {
                WriteNode(name, new JsonNull());
                return;
            }
            var array = new JsonArray();
            WriteNode(name, array);
            Push(array);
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
            var array = ReadNode(name) as JsonArray;
            if (array == null)
                return null;
            // The type must implement IList and have a parameterless constructor.
            var result = (IList)Activator.CreateInstance(type);
            var elementType = TypeHelpers.GetBaseGenericArgument(type);
            Push(array);
            try
            {
                for (int i = 0; i < array.Count; i++)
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
                WriteNode(name, new JsonNull());
                return;
            }
            var obj = new JsonObject();
            // A custom enum is written as {"type": name, "value": text}, which ReadCustomEnum
            // expects.
            obj.AddTextItem("type", new JsonString(value.TypeName));
            obj.AddTextItem("value", new JsonString(value.StringValue));
            WriteNode(name, obj);
        }

        public override ICustomEnum ReadCustomEnum(string name)
        {
            var obj = ReadNode(name) as JsonObject;
            if (obj == null)
                return null;
            // The type name from the JSON decides which instance is created.
            var result = (ICustomEnum)TypeManager.CreateInstance(AsText(obj.FindTextItem("type")));
            result.StringValue = AsText(obj.FindTextItem("value"));
            return result;
        }

        /// <summary>An object's fields go into the current object itself; only null is written as a value.</summary>
        protected override void BeginWriteObject(string name, object value)
        {
            // No new level is pushed, so the object's fields are written into the current object
            // and EndWriteObject has nothing to pop.
            if (value == null)
                WriteNode(name, new JsonNull());
        }

        protected override void EndWriteObject()
        {
        }

        protected override object BeginReadObject(string name, Type type)
        {
            // The instance's fields are then read from the current object, matching how they were
            // written.
            return Activator.CreateInstance(type);
        }

        protected override void EndReadObject()
        {
        }

        protected override bool BeginWriteComplex(string name, ComplexType value)
        {
            if (value == null)
            {
                WriteNode(name, new JsonNull());
                // After a null nothing is pushed; only a true result opens a level that
                // EndWriteComplex pops.
                return false;
            }
            var obj = new JsonObject();
            if (fMessage.IncludeTypeName)
                obj.AddTextItem("__type", new JsonString(TypeHelpers.GetTypeName(value.GetType())));
            WriteNode(name, obj);
            Push(obj);
            return true;
        }

        protected override void EndWriteComplex(ComplexType value)
        {
            Pop();
        }

        protected override bool BeginReadComplex(string name, Type type, out ComplexType value)
        {
            value = null;
            var obj = ReadNode(name) as JsonObject;
            if (obj == null)
                return false;
            var typeName = AsText(obj.FindTextItem("__type"));
            // A "__type" in the JSON takes precedence over the declared type.
            if (!String.IsNullOrEmpty(typeName))
                value = CreateComplexTypeInstance(typeName);
            else
                value = (ComplexType)Activator.CreateInstance(type);
            // Fields are read from this object until EndReadComplex pops back to the parent.
            Push(obj);
            return true;
        }

        protected override void EndReadComplex()
        {
            Pop();
        }
        #endregion
    }
}
