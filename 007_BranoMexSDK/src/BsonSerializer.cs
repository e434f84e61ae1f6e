namespace BranoMex.SDK
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Xml;
    using BranoMex.SDK.Exceptions;
    using BranoMex.SDK.Helpers;
    using BranoMex.SDK.Types;

    /// <summary>
    /// The serializer of BsonMessage: writes into and reads from the message's CurrentObject,
    /// by name in documents and in order in arrays.
    /// </summary>
    public class BsonSerializer : Serializer
    {
        private readonly BsonMessage fMessage;
        /// <summary>
        /// Saved (CurrentObject, fIndex) pairs, so leaving a nested array or document restores the
        /// outer read position.
        /// </summary>
        private readonly Stack<KeyValuePair<BsonElement, int>> fStack = new Stack<KeyValuePair<BsonElement, int>>();
        /// <summary>
        /// The next position to read in the current array. Arrays are read in order and names are
        /// ignored.
        /// </summary>
        private int fIndex;

        public BsonSerializer(BsonMessage message)
        {
            fMessage = message;
        }

        public override void WriteToStream(Stream stream)
        {
            fMessage.WriteToStream(stream);
        }

        public override void ReadFromStream(Stream stream)
        {
            fMessage.ReadFromStream(stream);
        }

        #region elements
        /// <summary>
        /// Every Push needs a Pop. Callers pair them in try/finally so an exception mid-array still
        /// restores the outer object.
        /// </summary>
        private void Push(BsonElement element)
        {
            fStack.Push(new KeyValuePair<BsonElement, int>(fMessage.CurrentObject, fIndex));
            fMessage.CurrentObject = element;
            fIndex = 0;
        }

        private void Pop()
        {
            // Stack<T>.Pop throws InvalidOperationException when nothing was pushed.
            var saved = fStack.Pop();
            fMessage.CurrentObject = saved.Key;
            fIndex = saved.Value;
        }

        /// <summary>The collection a new value goes into, with the name it takes there.</summary>
        private BsonCollection Target(ref string name)
        {
            var current = fMessage.CurrentObject;
            if (current == null)
            {
                // A response without WrapResult carries its one result as "result" itself.
                name = "result";
                // Every top-level write replaces the previous "result", so only the last value
                // written at top level remains.
                fMessage.ContainsData = true;
                return Replace(fMessage.RootObject, name);
            }
            // Array elements are positional, so the name is dropped.
            if (current.IsArray())
                return current.AsArray;
            // A null name becomes the empty name. Writing a name twice keeps only the later value,
            // which is placed last.
            return Replace(current.AsDocument, name ?? String.Empty);
        }

        private static BsonCollection Replace(BsonDocument document, string name)
        {
            var old = document.FindItem(name);
            if (old != null)
                document.Items.Remove(old);
            return document;
        }

        private BsonElement NewElement(string name)
        {
            var owner = Target(ref name);
            var element = new BsonElement(owner);
            // Only elements of a document carry a name.
            if (owner is BsonDocument)
                element.Name = name;
            return element;
        }

        private BsonElement NewCollection(string name, bool array)
        {
            var owner = Target(ref name);
            var document = owner as BsonDocument;
            if (document != null)
                return array ? document.AddArray(name) : document.AddDocument(name);
            // Target returns either a document or an array, so this cast holds.
            return array ? ((BsonArray)owner).AddArray() : ((BsonArray)owner).AddDocument();
        }

        private void WriteNull(string name)
        {
            NewElement(name).SetAsNull();
        }

        private BsonElement ReadElement(string name)
        {
            var current = fMessage.CurrentObject;
            if (current == null)
                return null;
            // At the top of an unwrapped response the current object is the result itself, and it
            // is returned whatever name is asked for.
            if (fStack.Count == 0 && !fMessage.WrapResult && fMessage.MessageType == MessageType.Response)
                return current;
            if (current.IsArray())
            {
                var array = current.AsArray;
                // Past the end this returns null without advancing, so missing trailing items read
                // as defaults.
                return fIndex < array.Count ? array[fIndex++] : null;
            }
            if (!current.IsDocument())
                return null;
            var document = current.AsDocument;
            // An exact match is tried first. A null name looks up only the empty name, with no
            // case-insensitive retry.
            var result = document.FindItem(name ?? String.Empty);
            // Falls back to the first item whose name matches ignoring case, e.g. "userId" finds
            // "UserID".
            if (result == null && name != null)
                foreach (var item in document.Items)
                    if (String.Equals(item.Name, name, StringComparison.OrdinalIgnoreCase))
                        return item;
            return result;
        }

        private static bool IsNull(BsonElement element)
        {
            return element == null || element.IsNull();
        }

        private string ReadText(string name)
        {
            var element = ReadElement(name);
            return IsNull(element) ? null : element.AsString;
        }
        #endregion

        #region simple values
        private void WriteText(string name, string value)
        {
            if (value == null)
                WriteNull(name);
            else
                NewElement(name).AsString = value;
        }

        public override void WriteAnsiString(string name, string value) { WriteText(name, value); }
        public override void WriteWideString(string name, string value) { WriteText(name, value); }
        public override void WriteUtf8String(string name, string value) { WriteText(name, value); }
        public override string ReadAnsiString(string name) { return ReadText(name); }
        public override string ReadWideString(string name) { return ReadText(name); }
        public override string ReadUtf8String(string name) { return ReadText(name); }

        public override void WriteInt32(string name, int value) { NewElement(name).AsInt32 = value; }
        public override void WriteInt64(string name, long value) { NewElement(name).AsInt64 = value; }
        public override void WriteDouble(string name, double value) { NewElement(name).AsDouble = value; }
        public override void WriteBoolean(string name, bool value) { NewElement(name).AsBoolean = value; }
        public override void WriteDateTime(string name, DateTime value) { NewElement(name).AsDateTime = value; }
        public override void WriteGuid(string name, Guid value) { NewElement(name).AsGuid = value; }
        /// <summary>
        /// Decimal has no BSON element type here, so it travels as an invariant string that keeps
        /// its scale: 12.50m is written as "12.50".
        /// </summary>
        public override void WriteDecimal(string name, decimal value) { NewElement(name).AsString = value.ToString(CultureInfo.InvariantCulture); }
        public override void WriteCurrency(string name, decimal value) { WriteDecimal(name, value); }

        /// <summary>
        /// A missing element reads as the type's default: 0, false or DateTime.MinValue.
        /// </summary>
        public override int ReadInt32(string name) { var e = ReadElement(name); return e == null ? 0 : e.AsInt32; }
        public override long ReadInt64(string name) { var e = ReadElement(name); return e == null ? 0 : e.AsInt64; }
        public override double ReadDouble(string name) { var e = ReadElement(name); return e == null ? 0 : e.AsDouble; }
        public override bool ReadBoolean(string name) { var e = ReadElement(name); return e != null && e.AsBoolean; }
        public override DateTime ReadDateTime(string name) { var e = ReadElement(name); return e == null ? DateTime.MinValue : e.AsDateTime; }
        public override Guid ReadGuid(string name) { var e = ReadElement(name); return IsNull(e) ? Guid.Empty : ToGuid(e); }
        /// <summary>
        /// NumberStyles.Float accepts a sign, a decimal point and an exponent ("1.5E2" reads as
        /// 150), but no thousands separators.
        /// </summary>
        public override decimal ReadDecimal(string name) { var s = ReadText(name); return s == null ? 0 : Decimal.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture); }
        public override decimal ReadCurrency(string name) { return ReadDecimal(name); }

        private static Guid ToGuid(BsonElement element)
        {
            // Accepts either a stored Guid or its string form.
            return element.IsGuid() ? element.AsGuid : new Guid(element.AsString);
        }

        public override void WriteNullableInt32(string name, int? value) { if (value.HasValue) WriteInt32(name, value.Value); else WriteNull(name); }
        public override void WriteNullableInt64(string name, long? value) { if (value.HasValue) WriteInt64(name, value.Value); else WriteNull(name); }
        public override void WriteNullableDouble(string name, double? value) { if (value.HasValue) WriteDouble(name, value.Value); else WriteNull(name); }
        public override void WriteNullableBoolean(string name, bool? value) { if (value.HasValue) WriteBoolean(name, value.Value); else WriteNull(name); }
        public override void WriteNullableDateTime(string name, DateTime? value) { if (value.HasValue) WriteDateTime(name, value.Value); else WriteNull(name); }
        public override void WriteNullableGuid(string name, Guid? value) { if (value.HasValue) WriteGuid(name, value.Value); else WriteNull(name); }
        public override void WriteNullableDecimal(string name, decimal? value) { if (value.HasValue) WriteDecimal(name, value.Value); else WriteNull(name); }
        public override void WriteNullableCurrency(string name, decimal? value) { WriteNullableDecimal(name, value); }

        public override int? ReadNullableInt32(string name) { var e = ReadElement(name); return IsNull(e) ? (int?)null : e.AsInt32; }
        public override long? ReadNullableInt64(string name) { var e = ReadElement(name); return IsNull(e) ? (long?)null : e.AsInt64; }
        public override double? ReadNullableDouble(string name) { var e = ReadElement(name); return IsNull(e) ? (double?)null : e.AsDouble; }
        public override bool? ReadNullableBoolean(string name) { var e = ReadElement(name); return IsNull(e) ? (bool?)null : e.AsBoolean; }
        public override DateTime? ReadNullableDateTime(string name) { var e = ReadElement(name); return IsNull(e) ? (DateTime?)null : e.AsDateTime; }
        public override Guid? ReadNullableGuid(string name) { var e = ReadElement(name); return IsNull(e) ? (Guid?)null : ToGuid(e); }
        public override decimal? ReadNullableDecimal(string name) { var s = ReadText(name); return s == null ? (decimal?)null : Decimal.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture); }
        public override decimal? ReadNullableCurrency(string name) { return ReadNullableDecimal(name); }

        /// <summary>
        /// Enums travel by name. A flags value is written as "A, B", which Enum.Parse reads back.
        /// </summary>
        public override void WriteEnum(string name, Enum value) { WriteText(name, value.ToString()); }
        public override void WriteNullableEnum(string name, Enum value) { WriteText(name, value == null ? null : value.ToString()); }
        /// <summary>
        /// Parsing ignores case and also accepts a numeric string. A missing value gives the enum's
        /// 0.
        /// </summary>
        public override Enum ReadEnum(string name, Type type) { var s = ReadText(name); return s == null ? (Enum)Enum.ToObject(type, 0) : (Enum)Enum.Parse(type, s, true); }
        /// <summary>
        /// The type may be given as Nullable&lt;TEnum&gt;, but parsing needs the enum type itself.
        /// </summary>
        public override Enum ReadNullableEnum(string name, Type type) { var s = ReadText(name); return s == null ? null : (Enum)Enum.Parse(Nullable.GetUnderlyingType(type) ?? type, s, true); }

        public override void WriteXml(string name, XmlNode value) { WriteText(name, value == null ? null : value.OuterXml); }

        public override XmlNode ReadXml(string name)
        {
            var s = ReadText(name);
            if (s == null)
                return null;
            // LoadXml throws XmlException on malformed text. The returned node belongs to a new
            // XmlDocument.
            var document = new XmlDocument();
            document.LoadXml(s);
            return document.DocumentElement;
        }

        public override void WriteBinary(string name, Stream value)
        {
            if (value == null)
                WriteNull(name);
            else
                NewElement(name).AsBinary = StreamHelpers.StreamToBuffer(value, true);
        }

        public override Binary ReadBinary(string name)
        {
            var e = ReadElement(name);
            return IsNull(e) ? null : new Binary(e.AsBinary);
        }
        #endregion

        #region variants, arrays and objects
        public override void WriteVariant(string name, object value)
        {
            // A byte[] stays one value. Every other array becomes a BSON array of positional
            // items, nested arrays included.
            if (value is Array && !(value is byte[]))
            {
                var array = NewCollection(name, true);
                Push(array);
                try
                {
                    foreach (var item in (Array)value)
                        WriteVariant(null, item);
                }
                finally
                {
                    Pop();
                }
                return;
            }
            // A decimal is stored as a double and loses digits beyond double precision. DBNull is
            // stored as null.
            if (value is decimal)
                value = (double)(decimal)value;
            else if (value is DBNull)
                value = null;
            NewElement(name).AsVariant = value;
        }

        public override object ReadVariant(string name)
        {
            var e = ReadElement(name);
            if (e == null)
                return null;
            if (!e.IsArray())
                return e.AsVariant;
            // Any stored array comes back as object[], whatever element type was written.
            var array = e.AsArray;
            var result = new object[array.Count];
            Push(e);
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

        public override void WriteArray(string name, Array value, StreamingFormat format)
        {
            if (value == null)
            {
                WriteNull(name);
                return;
            }
            var array = NewCollection(name, true);
            Push(array);
            try
            {
                // Items are written unnamed, with the runtime element type of the array.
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
            var e = ReadElement(name);
            // A missing, null or non-array element gives null.
            if (e == null || !e.IsArray())
                return null;
            // type must be an array type. Its element type drives each positional Read.
            var elementType = type.GetElementType();
            var result = Array.CreateInstance(elementType, e.AsArray.Count);
            Push(e);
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

        public override void WriteCustomEnum(string name, ICustomEnum value)
        {
            if (value == null)
            {
                WriteNull(name);
                return;
            }
            // A custom enum is stored as a document with "type" and "value", and on read it is
            // recreated from the type name.
            var document = NewCollection(name, false).AsDocument;
            document.AddString("type", value.TypeName);
            document.AddString("value", value.StringValue);
        }

        public override ICustomEnum ReadCustomEnum(string name)
        {
            var e = ReadElement(name);
            if (e == null || !e.IsDocument())
                return null;
            var result = (ICustomEnum)TypeManager.CreateInstance(e.AsDocument.ItemByName("type").AsString);
            result.StringValue = e.AsDocument.ItemByName("value").AsString;
            return result;
        }

        /// <summary>An object's fields go into the current document itself; only null is written as a value.</summary>
        protected override void BeginWriteObject(string name, object value)
        {
            if (value == null)
                WriteNull(name);
        }

        protected override void EndWriteObject()
        {
        }

        protected override object BeginReadObject(string name, Type type)
        {
            // type needs a public parameterless constructor, or Activator.CreateInstance throws
            // MissingMethodException.
            return Activator.CreateInstance(type);
        }

        protected override void EndReadObject()
        {
        }

        protected override bool BeginWriteComplex(string name, ComplexType value)
        {
            if (value == null)
            {
                WriteNull(name);
                return false;
            }
            var element = NewCollection(name, false);
            // "__type" goes in before the fields, so a reader can create the actual subclass
            // instead of the declared type.
            if (fMessage.IncludeTypeName)
                element.AsDocument.AddString("__type", TypeHelpers.GetTypeName(value.GetType()));
            // Returning true leaves the element pushed until EndWriteComplex. Returning false
            // pushes nothing.
            Push(element);
            return true;
        }

        protected override void EndWriteComplex(ComplexType value)
        {
            Pop();
        }

        protected override bool BeginReadComplex(string name, Type type, out ComplexType value)
        {
            value = null;
            var e = ReadElement(name);
            if (e == null || !e.IsDocument())
                return false;
            var typeName = e.AsDocument.FindItem("__type");
            // A stored "__type" wins over the declared type. The "__type" item stays in the
            // document.
            if (typeName != null && typeName.IsString())
                value = CreateComplexTypeInstance(typeName.AsString);
            else
                value = (ComplexType)Activator.CreateInstance(type);
            Push(e);
            return true;
        }

        protected override void EndReadComplex()
        {
            Pop();
        }
        #endregion
    }
}
