namespace BranoMex.SDK
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using System.Web;
    using System.Xml;
    using BranoMex.SDK.Exceptions;
    using BranoMex.SDK.Helpers;
    using BranoMex.SDK.Types;

    /// <summary>
    /// The serializer of PostMessage: every value is one form field of text named after its
    /// parameter; a null value sends no field. The fields of a struct are "name.Field", the items
    /// of an array "name[0]", "name[1]", ... (nested: "orders[0].Lines[2].Amount"); the struct's
    /// own field holds its type name, the array's own field its length (a form that leaves it out
    /// gets the items up to the first missing one). A Variant other than a string, and a custom
    /// enum, name their type in the field "name.Type".
    /// </summary>
    public class PostSerializer : Serializer
    {
        private const string TYPE_SUFFIX = ".Type";
        private const string VARIANT_ARRAY = "VariantArray";

        /// <summary>
        /// A list, so fields go out in the order written. A name may repeat here, though the reader
        /// keeps only its first value.
        /// </summary>
        private readonly List<KeyValuePair<string, string>> fFields = new List<KeyValuePair<string, string>>();
        /// <summary>
        /// Case-insensitive, to match the OrdinalIgnoreCase prefix test in IsPresent.
        /// </summary>
        private readonly Dictionary<string, string> fValues = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Holds the prefix, array flag and next index of each enclosing struct or array, which Pop
        /// restores.
        /// </summary>
        private readonly Stack<Tuple<string, bool, int>> fStack = new Stack<Tuple<string, bool, int>>();
        private string fPrefix;
        private bool fInArray;
        private int fIndex;

        /// <summary>The fields written so far, in their order.</summary>
        internal IList<KeyValuePair<string, string>> Fields
        {
            get { return fFields; }
        }

        public override void WriteToStream(Stream stream)
        {
            WriteFields(fFields, stream);
        }

        /// <summary>Writes the fields as one form body: name=value pairs joined by '&amp;', URL-encoded UTF-8.</summary>
        internal static void WriteFields(IEnumerable<KeyValuePair<string, string>> fields, Stream stream)
        {
            var text = new StringBuilder();
            foreach (var field in fields)
            {
                if (text.Length > 0)
                    text.Append('&');
                // UrlEncode writes UTF-8 percent escapes and turns spaces into '+'. UrlDecode
                // reads '+' back as a space.
                text.Append(HttpUtility.UrlEncode(field.Key)).Append('=').Append(HttpUtility.UrlEncode(field.Value));
            }
            StreamHelpers.Utf8StringToStream(text.ToString(), stream);
        }

        /// <summary>Reads a form body; names are found without regard to case, and of a repeated name the first value counts.</summary>
        public override void ReadFromStream(Stream stream)
        {
            // Byte order mark detection is on, so a leading mark picks the encoding and is not
            // read as text.
            var text = new StreamReader(stream, Encoding.UTF8, true).ReadToEnd();
            foreach (var pair in text.Split('&'))
            {
                if (pair.Length == 0)
                    continue;
                // A pair without '=' is a name with an empty value: "a&b=1" gives a = "" and b =
                // "1".
                var equals = pair.IndexOf('=');
                var name = HttpUtility.UrlDecode(equals < 0 ? pair : pair.Substring(0, equals));
                // Checked first because Dictionary.Add throws on a repeated key. "A" and "a" count
                // as the same name.
                if (!fValues.ContainsKey(name))
                    fValues.Add(name, equals < 0 ? String.Empty : HttpUtility.UrlDecode(pair.Substring(equals + 1)));
            }
        }

        #region field names
        /// <summary>The field name of the next value: in an array the next index, else the name under the current struct.</summary>
        private string FieldName(string name)
        {
            // Every call inside an array uses up an index, even for a null value that adds no
            // field. Writer and reader must therefore call this once per item, in the same order.
            if (fInArray)
                return fPrefix + "[" + (fIndex++).ToString(CultureInfo.InvariantCulture) + "]";
            // At the top level the parameter name is the field name itself.
            return fPrefix == null ? name : fPrefix + "." + name;
        }

        private void Push(string field, bool inArray)
        {
            fStack.Push(Tuple.Create(fPrefix, fInArray, fIndex));
            fPrefix = field;
            fInArray = inArray;
            // A nested struct or array numbers its own items from [0].
            fIndex = 0;
        }

        private void Pop()
        {
            var saved = fStack.Pop();
            fPrefix = saved.Item1;
            fInArray = saved.Item2;
            fIndex = saved.Item3;
        }

        /// <summary>Names the following values as fields of the named value (PostMessage's exception).</summary>
        internal void Enter(string name)
        {
            // Must be paired with Leave, which restores the scope saved here.
            Push(FieldName(name), false);
        }

        internal void Leave()
        {
            Pop();
        }

        private void Add(string field, string text)
        {
            // Null text adds no field, so a reader finds the name missing.
            if (text != null)
                fFields.Add(new KeyValuePair<string, string>(field, text));
        }

        private string Get(string field)
        {
            string result;
            return fValues.TryGetValue(field, out result) ? result : null;
        }

        /// <summary>A struct or array is there when its own field or a field under it is.</summary>
        private bool IsPresent(string field)
        {
            if (Get(field) != null)
                return true;
            foreach (var key in fValues.Keys)
                if (key.Length > field.Length && key.StartsWith(field, StringComparison.OrdinalIgnoreCase) && (key[field.Length] == '.' || key[field.Length] == '['))
                    return true;
            return false;
        }

        /// <summary>The length of the array at field, -1 when there is none.</summary>
        private int Length(string field)
        {
            var text = Get(field);
            // An explicit length field wins over the items actually present. Items it counts that
            // are missing read as missing values.
            if (!String.IsNullOrEmpty(text))
                return (int)FromText(field, text, typeof(int));
            // Without a length field, consecutive indexes are counted. "a[0]" and "a[1].X" with no
            // "a[2]" give 2, and a gap ends the count.
            var length = 0;
            while (IsPresent(field + "[" + length.ToString(CultureInfo.InvariantCulture) + "]"))
                length++;
            // Finding no items means there is no array, so a missing array reads as null. Only an
            // explicit "0" gives an empty one.
            return length > 0 ? length : -1;
        }
        #endregion

        #region text of values
        private static string ToText(object value)
        {
            if (value == null || value is DBNull)
                return null;
            // Written in lower case; Boolean.Parse reads either case back.
            if (value is bool)
                return (bool)value ? "true" : "false";
            if (value is DateTime)
                return DateTimeConverter.ConvertToString((DateTime)value);
            // "R" gives a round-trip form, so parsing the text returns the same double.
            if (value is double || value is float)
                return Convert.ToDouble(value).ToString("R", CultureInfo.InvariantCulture);
            if (value is byte[])
                return Convert.ToBase64String((byte[])value);
            if (value is Stream)
                return Convert.ToBase64String(StreamHelpers.StreamToBuffer((Stream)value, true));
            if (value is XmlNode)
                return ((XmlNode)value).OuterXml;
            // Strings, whole numbers, decimals, Guids (as "D") and enums (by name).
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>The value of a field's text; an empty or missing text gives null.</summary>
        private static object FromText(string field, string text, Type type)
        {
            // An empty field, as a blank form input sends, reads the same as a missing one.
            if (String.IsNullOrEmpty(text))
                return null;
            try
            {
                if (type == typeof(int))
                    return Int32.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture);
                if (type == typeof(long))
                    return Int64.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture);
                if (type == typeof(double))
                    return Double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
                if (type == typeof(decimal))
                    return Decimal.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
                if (type == typeof(bool))
                    return Boolean.Parse(text);
                if (type == typeof(DateTime))
                    return DateTimeConverter.ConvertToDateTime(text);
                if (type == typeof(Guid))
                    return new Guid(text);
                if (type == typeof(Binary))
                    return new Binary(Convert.FromBase64String(text));
                if (type == typeof(XmlNode))
                {
                    var document = new XmlDocument();
                    document.LoadXml(text);
                    return document.DocumentElement;
                }
                // Names are matched without regard to case; ToText writes enums by name.
                if (type.IsEnum)
                    return Enum.Parse(type, text, true);
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is ArgumentException || ex is XmlException)
            {
                throw new PostSerializationException(String.Format("The field '{0}' holds '{1}', which is no {2}.", field, text, type.Name));
            }
            // Reached for any type not listed above, string included. Strings are read through
            // Get, not here.
            throw new SerializerException("Type '" + type.FullName + "' is not supported by the POST message");
        }

        private void WriteText(string name, object value)
        {
            Add(FieldName(name), ToText(value));
        }

        private object ReadValue(string name, Type type)
        {
            var field = FieldName(name);
            return FromText(field, Get(field), type);
        }
        #endregion

        #region simple values
        public override void WriteAnsiString(string name, string value) { WriteText(name, value); }
        public override void WriteWideString(string name, string value) { WriteText(name, value); }
        public override void WriteUtf8String(string name, string value) { WriteText(name, value); }
        /// <summary>
        /// Strings bypass FromText, so an empty field reads as "" while a missing one reads as
        /// null.
        /// </summary>
        public override string ReadAnsiString(string name) { return Get(FieldName(name)); }
        public override string ReadWideString(string name) { return Get(FieldName(name)); }
        public override string ReadUtf8String(string name) { return Get(FieldName(name)); }

        public override void WriteInt32(string name, int value) { WriteText(name, value); }
        public override void WriteInt64(string name, long value) { WriteText(name, value); }
        public override void WriteDouble(string name, double value) { WriteText(name, value); }
        public override void WriteDecimal(string name, decimal value) { WriteText(name, value); }
        public override void WriteCurrency(string name, decimal value) { WriteText(name, value); }
        public override void WriteBoolean(string name, bool value) { WriteText(name, value); }
        public override void WriteGuid(string name, Guid value) { WriteText(name, value); }
        public override void WriteDateTime(string name, DateTime value) { WriteText(name, value); }
        public override void WriteEnum(string name, Enum value) { WriteText(name, value); }
        public override void WriteXml(string name, XmlNode value) { WriteText(name, value); }
        public override void WriteBinary(string name, Stream value) { WriteText(name, value); }

        public override void WriteNullableInt32(string name, int? value) { WriteText(name, value); }
        public override void WriteNullableInt64(string name, long? value) { WriteText(name, value); }
        public override void WriteNullableDouble(string name, double? value) { WriteText(name, value); }
        public override void WriteNullableDecimal(string name, decimal? value) { WriteText(name, value); }
        public override void WriteNullableCurrency(string name, decimal? value) { WriteText(name, value); }
        public override void WriteNullableBoolean(string name, bool? value) { WriteText(name, value); }
        public override void WriteNullableGuid(string name, Guid? value) { WriteText(name, value); }
        public override void WriteNullableDateTime(string name, DateTime? value) { WriteText(name, value); }
        public override void WriteNullableEnum(string name, Enum value) { WriteText(name, value); }

        /// <summary>
        /// A missing or empty field gives the type's default: 0, false, Guid.Empty or
        /// DateTime.MinValue.
        /// </summary>
        public override int ReadInt32(string name) { return (int?)ReadValue(name, typeof(int)) ?? 0; }
        public override long ReadInt64(string name) { return (long?)ReadValue(name, typeof(long)) ?? 0; }
        public override double ReadDouble(string name) { return (double?)ReadValue(name, typeof(double)) ?? 0; }
        public override decimal ReadDecimal(string name) { return (decimal?)ReadValue(name, typeof(decimal)) ?? 0; }
        public override decimal ReadCurrency(string name) { return ReadDecimal(name); }
        public override bool ReadBoolean(string name) { return (bool?)ReadValue(name, typeof(bool)) ?? false; }
        public override Guid ReadGuid(string name) { return (Guid?)ReadValue(name, typeof(Guid)) ?? Guid.Empty; }
        public override DateTime ReadDateTime(string name) { return (DateTime?)ReadValue(name, typeof(DateTime)) ?? DateTime.MinValue; }
        /// <summary>
        /// Falls back to the value 0 of the enum type, whether or not a member has that value.
        /// </summary>
        public override Enum ReadEnum(string name, Type type) { return (Enum)ReadValue(name, type) ?? (Enum)Enum.ToObject(type, 0); }
        public override XmlNode ReadXml(string name) { return (XmlNode)ReadValue(name, typeof(XmlNode)); }
        public override Binary ReadBinary(string name) { return (Binary)ReadValue(name, typeof(Binary)); }

        public override int? ReadNullableInt32(string name) { return (int?)ReadValue(name, typeof(int)); }
        public override long? ReadNullableInt64(string name) { return (long?)ReadValue(name, typeof(long)); }
        public override double? ReadNullableDouble(string name) { return (double?)ReadValue(name, typeof(double)); }
        public override decimal? ReadNullableDecimal(string name) { return (decimal?)ReadValue(name, typeof(decimal)); }
        public override decimal? ReadNullableCurrency(string name) { return ReadNullableDecimal(name); }
        public override bool? ReadNullableBoolean(string name) { return (bool?)ReadValue(name, typeof(bool)); }
        public override Guid? ReadNullableGuid(string name) { return (Guid?)ReadValue(name, typeof(Guid)); }
        public override DateTime? ReadNullableDateTime(string name) { return (DateTime?)ReadValue(name, typeof(DateTime)); }
        /// <summary>
        /// Unwraps Nullable&lt;T&gt;, so FromText sees the enum type itself and its IsEnum test
        /// holds.
        /// </summary>
        public override Enum ReadNullableEnum(string name, Type type) { return (Enum)ReadValue(name, Nullable.GetUnderlyingType(type) ?? type); }
        #endregion

        #region variants, arrays and objects
        /// <summary>The RODL name of a Variant's type, which TypeManager.FindAnyType reads back.</summary>
        private static string VariantTypeName(object value)
        {
            // short and byte are sent as Integer, so they read back as int.
            if (value is int || value is short || value is byte)
                return "Integer";
            if (value is long)
                return "Int64";
            // float is sent as Double and reads back as double.
            if (value is double || value is float)
                return "Double";
            if (value is decimal)
                return "Decimal";
            if (value is bool)
                return "Boolean";
            if (value is DateTime)
                return "DateTime";
            if (value is Guid)
                return "Guid";
            // Both read back as byte[], through Binary.
            if (value is byte[] || value is Stream)
                return "Binary";
            throw new SerializerException(String.Format("Type '{0}' is not supported in a Variant", value.GetType().FullName));
        }

        public override void WriteVariant(string name, object value)
        {
            var field = FieldName(name);
            var array = value as Array;
            // byte[] is a single Binary value, not an array of variants.
            if (array != null && !(value is byte[]))
            {
                // The length and the type VariantArray come before the items, which are named
                // "name[0]", "name[1]" and so on. A nested array goes under "name[0][0]".
                Add(field, ToText(array.Length));
                Add(field + TYPE_SUFFIX, VARIANT_ARRAY);
                Push(field, true);
                try
                {
                    foreach (var item in array)
                        WriteVariant(null, item);
                }
                finally
                {
                    // finally keeps the scope stack balanced if an item throws.
                    Pop();
                }
                return;
            }
            // A string, null or DBNull gets no Type field, so the reader returns the plain text.
            // Null and DBNull send no field at all and read back as null.
            var typeName = value == null || value is string || value is DBNull ? null : VariantTypeName(value);
            Add(field, ToText(value));
            Add(field + TYPE_SUFFIX, typeName);
        }

        /// <summary>A field without a type, as a plain form sends it, is a string.</summary>
        public override object ReadVariant(string name)
        {
            var field = FieldName(name);
            var text = Get(field);
            var typeName = Get(field + TYPE_SUFFIX);
            if (String.IsNullOrEmpty(typeName))
                return text;
            if (typeName == VARIANT_ARRAY)
            {
                // Length is -1 when neither items nor a length field are present, which gives an
                // empty array here rather than null.
                var result = new object[Math.Max(Length(field), 0)];
                Push(field, true);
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
            // An unknown type name throws, naming the Type field.
            var type = TypeManager.FindAnyType(typeName);
            if (type == null)
                throw new PostSerializationException(String.Format("The field '{0}' names the unknown type '{1}'.", field + TYPE_SUFFIX, typeName));
            var value = FromText(field, text, type);
            var binary = value as Binary;
            // Binary is handed back as byte[], the form WriteVariant accepts.
            return binary != null ? binary.ToArray() : value;
        }

        public override void WriteArray(string name, Array value, StreamingFormat format)
        {
            // FieldName comes before the null check, so a null array inside an enclosing array
            // still takes its index.
            var field = FieldName(name);
            if (value == null)
                return;
            Add(field, ToText(value.Length));
            // Items are written with the array's declared element type, not each item's own type.
            var elementType = value.GetType().GetElementType();
            Push(field, true);
            try
            {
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
            var field = FieldName(name);
            var length = Length(field);
            if (length < 0)
                return null;
            var elementType = type.GetElementType();
            var result = Array.CreateInstance(elementType, length);
            Push(field, true);
            try
            {
                for (int i = 0; i < length; i++)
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
            // The name is taken before the null check, for the same index reason as in WriteArray.
            var field = FieldName(name);
            if (value == null)
                return;
            Add(field, ToText(value.Count));
            Push(field, true);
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
            var field = FieldName(name);
            var length = Length(field);
            if (length < 0)
                return null;
            // type needs a public parameterless constructor and must implement IList.
            var result = (IList)Activator.CreateInstance(type);
            var elementType = TypeHelpers.GetBaseGenericArgument(type);
            Push(field, true);
            try
            {
                for (int i = 0; i < length; i++)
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
            // The name is taken before the null check, so a null value inside an array keeps its
            // index.
            var field = FieldName(name);
            if (value == null)
                return;
            Add(field, value.StringValue);
            Add(field + TYPE_SUFFIX, value.TypeName);
        }

        public override ICustomEnum ReadCustomEnum(string name)
        {
            var field = FieldName(name);
            var text = Get(field);
            if (text == null)
                return null;
            // The Type field names the class to create, and the field's text then becomes its
            // value.
            var result = (ICustomEnum)TypeManager.CreateInstance(Get(field + TYPE_SUFFIX));
            result.StringValue = text;
            return result;
        }

        protected override void BeginWriteObject(string name, object value)
        {
            var field = FieldName(name);
            if (value == null)
                return;
            // The struct's own field holds its type name, so IsPresent finds it even when every
            // member is null.
            Add(field, TypeHelpers.GetTypeName(value.GetType()));
            Push(field, false);
        }

        protected override void EndWriteObject()
        {
            Pop();
        }

        protected override object BeginReadObject(string name, Type type)
        {
            var field = FieldName(name);
            // Pushed even when the object is absent, so the Pop in EndReadObject stays balanced
            // either way.
            Push(field, false);
            return IsPresent(field) ? Activator.CreateInstance(type) : null;
        }

        protected override void EndReadObject()
        {
            Pop();
        }

        protected override bool BeginWriteComplex(string name, ComplexType value)
        {
            // The name is taken before the null check, so a null struct inside an array keeps its
            // index.
            var field = FieldName(name);
            if (value == null)
                return false;
            Add(field, TypeHelpers.GetTypeName(value.GetType()));
            Push(field, false);
            return true;
        }

        protected override void EndWriteComplex(ComplexType value)
        {
            Pop();
        }

        /// <summary>As in the Bin message, the declared type is made unless the struct names another.</summary>
        protected override bool BeginReadComplex(string name, Type type, out ComplexType value)
        {
            value = null;
            var field = FieldName(name);
            // Nothing is pushed when the struct is absent; the caller gets false.
            if (!IsPresent(field))
                return false;
            var className = Get(field);
            // An empty type name, as a form with only member fields gives, creates the declared
            // type. An abstract declared type is never created directly when a name is given.
            if (String.IsNullOrEmpty(className) || (!type.IsAbstract && TypeHelpers.GetTypeName(type) == className))
                value = (ComplexType)Activator.CreateInstance(type);
            else
                value = CreateComplexTypeInstance(className);
            Push(field, false);
            return true;
        }

        protected override void EndReadComplex()
        {
            Pop();
        }
        #endregion
    }
}
