/*
 * Turns an object's properties into JSON text and fills an existing object back from such text,
 * using reflection over instance properties whose getter is public or internal. On write,
 * DoSerialize builds a JsonObject tree, leaving out skipped, indexed, null, empty and
 * default-valued properties and recursing into nested objects and sequences. SerializeString then
 * sorts each nested object's keys with AlphaSort before writing the tree. On read,
 * DeserializeString tokenizes the text into a JsonObject, and DoDeserialize sets only the
 * properties whose key is found, reusing or creating nested objects and appending list items. The
 * stream and file overloads wrap these two string methods with UTF-8 conversion.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Text;
using BranoMex.Common;
using BranoMex.Common.Xml;
using BranoMex.SDK;
using BranoMex.SDK.Helpers;
using BranoMex.SDK.Json;

// ReSharper disable ForCanBeConvertedToForeach

namespace BranoMex.Common.Json
{
    /// <summary>
    /// Writes an object's readable properties as JSON with keys sorted, and fills an existing
    /// object back from JSON. Default, empty and null values are left out on write, so a
    /// missing key on read leaves the property as it was.
    /// </summary>
    public class AdvancedJsonSerializer
    {
        #region Helpers
        /// <summary>
        /// Signed check used by DoSerialize to choose a 64-bit comparison against the default; a
        /// boxed char or bool matches none of the three number helpers.
        /// </summary>
        private bool IsInt(object value)
        {
            return
                value is nint ||
                    value is long ||
                    value is int ||
                    value is short ||
                    value is sbyte;
        }

        /// <summary>
        /// Unsigned counterpart, compared as UInt64 so large ulong values keep their full range.
        /// </summary>
        private bool IsUInt(object value)
        {
            return 
                value is nuint ||
                    value is ulong ||
                    value is uint ||
                    value is ushort ||
                value is byte;
        }

        private bool IsFloat(object value)
        {
            return
                value is float ||
                    value is double ||
                    value is decimal;
        }

        /// <summary>
        /// Comparison for JsonObject.Sort: scalar values come before arrays and objects, then
        /// within a group a key equal to "Name" in any case comes first, then the rest in invariant
        /// case-insensitive order. Example: Zeta=1, Items=[...], name="x", Alpha=true orders as
        /// name, Alpha, Zeta, Items.
        /// </summary>
        private int AlphaSort(KeyValuePair<JsonBaseObject, JsonBaseObject> l, KeyValuePair<JsonBaseObject, JsonBaseObject> r)
        {
            var lt = !((l.Value.Type == JsonObjectType.Array) || (l.Value.Type == JsonObjectType.Object));
            var rt = !((r.Value.Type == JsonObjectType.Array) || (r.Value.Type == JsonObjectType.Object));
            if (lt && !rt)
                return -1;
            if (!lt && rt)
                return 1;
            // A non-string key becomes null, and String.Compare puts null before any string.
            var lk = (l.Key.Type == JsonObjectType.String) ? ((JsonString)l.Key).Value : null;
            var rk = (r.Key.Type == JsonObjectType.String) ? ((JsonString)r.Key).Value : null;
            if (String.Compare(lk, "Name", StringComparison.InvariantCultureIgnoreCase) == 0)
                return -1;
            if (String.Compare(rk, "Name", StringComparison.InvariantCultureIgnoreCase) == 0)
                return 1;
            return String.Compare(lk, rk, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Sorts an object's pairs with AlphaSort, then recurses into each value; arrays keep their
        /// item order, but objects inside them are sorted, and scalars are left as they are.
        /// </summary>
        private void DoSort(JsonBaseObject @object)
        {
            if (@object is JsonObject)
            {
                ((JsonObject)@object).Sort(AlphaSort);
                for (var i = 0; i < ((JsonObject)@object).Count; i++)
                    DoSort(((JsonObject)@object).GetValue(i));
            }
            else
            if (@object is JsonArray)
            {
                for (var i = 0; i < ((JsonArray)@object).Count; i++)
                    DoSort(((JsonArray)@object)[i]);
            }
        }

        /// <summary>
        /// Returns the first JsonValueMapAttribute, or null when there is none or the list is null;
        /// callers treat null as no mapping.
        /// </summary>
        protected static JsonValueMapAttribute GetValueMap(IEnumerable<BaseXmlAttribute> attributes)
        {
            if (attributes != null)
                foreach (var att in attributes)
                    if (att is JsonValueMapAttribute)
                        return (JsonValueMapAttribute)att;
            return null;
        }

        /// <summary>
        /// Never returns null, so DoDeserialize can read ItemType without a check and falls back to
        /// the list's IList&lt;T&gt; when ItemType is null.
        /// </summary>
        protected static XmlListOptionsAttribute GetlistOptionsAttribute(IEnumerable<BaseXmlAttribute> attributes)
        {
            if (attributes != null)
                foreach (var att in attributes)
                    if (att is XmlListOptionsAttribute)
                        return (XmlListOptionsAttribute)att;
            return new XmlListOptionsAttribute(null, XmlListGroupingOptions.GroupUnderRoot, "Items", 
                XmlItemNamingOptions.PreserveClassName, "Item", false);
        }

        protected static IDictionary<string, object> ListPropertiesToIgnore(IEnumerable<BaseXmlAttribute> attributes)
        {
            // Case-insensitive, with the values unused, so DoSerialize skips a property whatever
            // the casing of the skip name; two skip names differing only in case make Add throw.
            var result = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            if (attributes != null)
                foreach (var att in attributes)
                    if (att is XmlSkip)
                        result.Add(((XmlSkip)att).Name, null);
            return result;
        }

        /// <summary>
        /// Key used in the JSON: the first XmlRename name unless any JsonSkipRename is present,
        /// else the property name, or the type name when no property is given, cut at the backtick
        /// of a generic suffix, so List`1 becomes List.
        /// </summary>
        protected static string GetSerializationName(Type type, PropertyInfo propertyInfo, IEnumerable<BaseXmlAttribute> attributes)
        {
            var enableRename = true;
            if (attributes != null)
                foreach (var att in attributes)
                    if (att is JsonSkipRename)
                    {
                        enableRename = false;
                        break;
                    }
            if (enableRename)
            {
                if (attributes != null)
                    foreach (var att in attributes)
                        if (att is XmlRename)
                            return ((XmlRename)att).Name;
            }
            string result = (propertyInfo != null) ? propertyInfo.Name : type.Name;
            var idx = result.IndexOf('`');
            if (idx >= 0)
                result = result.Substring(0, idx);
            return result;
        }

        /// <summary>
        /// True when any XmlSkip is present, whatever its Name; on a property this drops it from
        /// both write and read.
        /// </summary>
        protected static bool IncludesIgnoreAttribute(IEnumerable<BaseXmlAttribute> attributes)
        {
            if (attributes != null)
                foreach (var att in attributes)
                    if (att is XmlSkip)
                        return true;
            return false;
        }

        /// <summary>
        /// Baseline a value-type property is compared against: the first DefaultValueAttribute
        /// value, or else the type's zero value from Activator (0, false, or the enum value 0), or
        /// null for reference types and for Nullable&lt;T&gt;.
        /// </summary>
        protected static object GetDefaultValueForProperty(PropertyInfo property)
        {
            var attr = property.GetCustomAttributes(typeof(DefaultValueAttribute), true);
            if ((attr?.Length > 0) && (attr[0] != null))
                return (attr[0] as DefaultValueAttribute).Value;
            else
            {
                var type = property.PropertyType;
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
        }
        #endregion
        /// <summary>
        /// Adds one key per written property of the object to jsonObject; the object must not be
        /// null, and its runtime type, not any declared type, decides which properties are visited.
        /// </summary>
        protected void DoSerialize(object @object, JsonObject jsonObject)
        {
            var type = @object.GetType();

            var classAttributes = type.GetCustomAttributes<BaseXmlAttribute>(true);
            var propertiesToIgnore = ListPropertiesToIgnore(classAttributes);
            // A PropertyInfo array implements ICollection<PropertyInfo>, so the loop always runs;
            // non-public properties are fetched here and filtered by their getter below.
            if (type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) is ICollection<PropertyInfo> classProperties)
                foreach (var property in classProperties)
                {
                    if (propertiesToIgnore.ContainsKey(property.Name))
                        continue;
                    // Indexers are left out, since GetValue with no index arguments throws for
                    // them.
                    if (property.GetIndexParameters().Length > 0)
                        continue;
                    var getter = property.GetGetMethod(true);
                    // Only public or internal getters count; private, protected and protected
                    // internal getters, and write-only properties, are skipped.
                    if (getter == null || !(getter.IsPublic || getter.IsAssembly))
                        continue;
                    var propertyAttributes = property.GetCustomAttributes<BaseXmlAttribute>(true);
                    if (IncludesIgnoreAttribute(propertyAttributes))
                        continue;
                    // Read before the leaf checks, so every visited getter runs even when its
                    // value is then left out.
                    var value = property.GetValue(@object, null);
                    var name = new JsonString(GetSerializationName(property.DeclaringType, property, propertyAttributes));
                    // Value types and strings are leaves; everything else is written as a nested
                    // object or a sequence. A Nullable<T> with no value arrives here as null and
                    // is skipped.
                    if (property.PropertyType.IsValueType || (property.PropertyType == typeof(string)))
                    {
                        if (value == null)
                            continue;
                        var defaultValue = GetDefaultValueForProperty(property);
                        var valueMap = GetValueMap(propertyAttributes);
                        // With a value map, every leaf, even a bool or a number, is written as the
                        // mapped text of its ToString and is never compared with its default.
                        if (valueMap == null)
                            switch (property.PropertyType)
                            {
                                case Type _ when property.PropertyType == typeof(string):
                                    {
                                        var sval = value.ToString();
                                        // Empty strings are dropped like nulls, so on read they
                                        // leave the property unchanged.
                                        if (!String.IsNullOrEmpty(sval))
                                            jsonObject.Add(name, new JsonString(sval));
                                        break;
                                    }
                                case Type _ when property.PropertyType == typeof(bool):
                                    {
                                        // The default must be a bool here, or the cast throws.
                                        if (((bool)defaultValue) != ((bool)value))
                                        {
                                            if (((bool)value))
                                                jsonObject.Add(name, new JsonTrue());
                                            else
                                                jsonObject.Add(name, new JsonFalse());
                                        }
                                        break;
                                    }
                                default:
                                    {
                                        if (property.PropertyType.IsEnum)
                                        {
                                            // Enums compare by underlying value and are written by
                                            // name; a flags value is written as its comma-joined
                                            // names, which Enum.Parse accepts on read.
                                            if (Convert.ToInt64(defaultValue) != Convert.ToInt64(value))
                                                jsonObject.Add(name, new JsonString(value.ToString()));
                                        }
                                        else
                                        {
                                            // A number equal to its declared default is left out;
                                            // any other, zero included, is written.
                                            if (IsFloat(defaultValue) && IsFloat(value))
                                            {
                                                // Default and value must fall in the same group to
                                                // be compared: a [DefaultValue(1)] on a double gives
                                                // a boxed int, so 1.0 matches no branch and is
                                                // written, and a Nullable<int> default of null never
                                                // matches, so its 0 is written.
                                                if (Convert.ToDouble(defaultValue) == Convert.ToDouble(value))
                                                    continue;
                                            }
                                            else
                                            if (IsInt(defaultValue) && IsInt(value))
                                            {
                                                if (Convert.ToInt64(defaultValue) == Convert.ToInt64(value))
                                                    continue;
                                            }
                                            else
                                            if (IsUInt(defaultValue) && IsUInt(value))
                                            {
                                                if (Convert.ToUInt64(defaultValue) == Convert.ToUInt64(value))
                                                    continue;
                                            }
                                            // Reached for non-default numbers, for pairs in
                                            // different groups and for other value types such as
                                            // char, DateTime or structs, which are all passed to
                                            // JsonNumber as they are.
                                            jsonObject.Add(name, new JsonNumber(value));
                                        }
                                        break;
                                    }
                            }
                        else
                           jsonObject.Add(name, new JsonString(valueMap.MapToJson(value.ToString())));
                    }
                    else
                    if (value != null)
                        if (value is IEnumerable)
                        {
                            // Array
                            JsonArray array = new JsonArray();
                            // Strings never reach here, being leaves above; a dictionary
                            // enumerates KeyValuePair items, each written as an object with Key
                            // and Value keys.
                            var enumerable = (IEnumerable)value;
                            // A fresh enumerator starts before the first item, so it needs no
                            // Reset, which enumerators made by iterator methods refuse. Every item
                            // is written as an object, so scalar items such as strings lose their
                            // value.
                            var enumerator = enumerable.GetEnumerator();
                            // A null item still adds an empty object, so the array has one entry
                            // per item.
                            while (enumerator.MoveNext())
                            {
                                var item = new JsonObject();
                                if (enumerator.Current != null)
                                    DoSerialize(enumerator.Current, item);
                                array.Add(item);
                            }
                            // An empty sequence adds no key, so on read the list is left as it is.
                            if (array.Count > 0)
                                jsonObject.Add(name, array);
                        }
                        else
                        {
                            // Class object
                            JsonObject item = new JsonObject();
                            DoSerialize(value, item);
                            // A nested object whose properties were all left out adds no key, so
                            // on read the property keeps its current value.
                            if (item.Count != 0)
                                jsonObject.Add(name, item);
                        }
                }
            // Each class-level XmlDynamicAttribute is bound to the object being written and adds
            // one string key when its Value is not empty; these keys follow all property keys.
            if (classAttributes != null)
                foreach (var att in classAttributes)
                    if ((att is XmlDynamicAttribute dynamicAttribute) && (dynamicAttribute != null))
                    {
                        dynamicAttribute.TargetObject = @object;
                        if (!String.IsNullOrEmpty(dynamicAttribute.Value))
                            jsonObject.Add(new JsonString(dynamicAttribute.Name), new JsonString(dynamicAttribute.Value));
                    }
        }

        /// <summary>
        /// Fills only the properties whose key is present. Unlike the write side, class-level skip
        /// attributes are not checked here. Only string, int, uint, bool, enum, class and interface
        /// types and numbers are handled, and any other value type throws.
        /// </summary>
        protected void DoDeserialize(object @object, JsonObject jsonObject)
        {
            var type = @object.GetType();
            if (type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) is ICollection<PropertyInfo> classProperties)
                foreach (var property in classProperties)
                {
                    // Same getter rule as on write, so a property without a public or internal
                    // getter is never filled, even when it has a setter.
                    var getter = property.GetGetMethod(true);
                    if (getter == null || !(getter.IsPublic || getter.IsAssembly))
                        continue;
                    var propertyAttributes = property.GetCustomAttributes<BaseXmlAttribute>(true);
                    if (IncludesIgnoreAttribute(propertyAttributes))
                        continue;
                    // The key is looked up under the write-side name; when it is missing the
                    // property is left unchanged.
                    var name = GetSerializationName(property.DeclaringType, property, propertyAttributes);
                    var idx = jsonObject.IndexOfTextKey(name);
                    if (idx == -1)
                        continue;
                    var valueToken = jsonObject.GetValue(idx);
                    
                    // Stays null when the token does not fit the property type, which leaves the
                    // property unchanged at the end.
                    object propertyValue = null;
                    var valueMap = GetValueMap(propertyAttributes);
                    // A mapped value is written as the mapped text of value.ToString() whatever its
                    // type, so the text is mapped back and then read as the property's type.
                    if ((valueMap != null) && (valueToken.Type == JsonObjectType.String) && !property.PropertyType.IsEnum)
                    {
                        // A null from MapFromJson leaves the property unchanged; a nullable target
                        // converts to its underlying type.
                        var text = valueMap.MapFromJson(((JsonString)valueToken).Value);
                        if (text != null)
                            propertyValue = Convert.ChangeType(text, Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType);
                    }
                    else
                    switch (property.PropertyType)
                    {
                        case Type _ when property.PropertyType == typeof(string):
                            {
                                if (valueToken.Type == JsonObjectType.String)
                                    propertyValue = ((JsonString)valueToken).Value;
                                break;
                            }
                        // The number goes through decimal, so a fraction is cut toward zero (2.9
                        // gives 2) and a value outside the uint range, such as -1, throws
                        // OverflowException.
                        case Type _ when property.PropertyType == typeof(uint):
                            {
                                if (valueToken.Type == JsonObjectType.Number)
                                    propertyValue = (uint)((JsonNumber)valueToken).AsDecimal;
                                break;
                            }
                        // Same decimal path as uint: -2.9 gives -2, and a value beyond the int
                        // range throws OverflowException.
                        case Type _ when property.PropertyType == typeof(int):
                            {
                                if (valueToken.Type == JsonObjectType.Number)
                                    propertyValue = (int)((JsonNumber)valueToken).AsDecimal;
                                break;
                            }
                        // Any token other than true or false, a string "true" included, is
                        // ignored.
                        case Type _ when property.PropertyType == typeof(bool):
                            {
                                if (valueToken.Type == JsonObjectType.False)
                                    propertyValue = false;
                                else
                                if (valueToken.Type == JsonObjectType.True)
                                    propertyValue = true;
                                break;
                            }
                        default:
                            {
                                if (property.PropertyType.IsEnum)
                                {
                                    if (valueToken.Type == JsonObjectType.String)
                                    {
                                        // The map is applied before parsing, which ignores case,
                                        // so "red" parses as Red; a name that matches nothing
                                        // makes Enum.Parse throw.
                                        string val = ((JsonString)valueToken).Value;
                                        if (valueMap != null)
                                            val = valueMap.MapFromJson(val);
                                        if (!String.IsNullOrEmpty(val))
                                            propertyValue = Enum.Parse(property.PropertyType, val, true);
                                    }
                                }
                                else 
                                if (property.PropertyType.IsClass || property.PropertyType.IsInterface)
                                {
                                    // A class- or interface-typed property given a scalar in the
                                    // JSON is skipped, and the object it already holds is kept.
                                    if (!(valueToken.Type == JsonObjectType.Object) && !(valueToken.Type == JsonObjectType.Array))
                                        continue;
                                    // The existing instance is reused, so values it already holds
                                    // survive unless the JSON gives new ones.
                                    propertyValue = property.GetValue(@object, null);
                                    if (propertyValue == null)
                                    {
                                        // A new instance can only be kept through a setter;
                                        // Activator needs a concrete type with a public
                                        // parameterless constructor, so a still-null interface or
                                        // abstract property throws.
                                        if (!property.CanWrite)
                                            throw new DataAbstract.DAException("Cannot write property " + property.Name);
                                        propertyValue = Activator.CreateInstance(property.PropertyType);
                                    }
                                    switch (valueToken.Type)
                                    {
                                        case JsonObjectType.Object:
                                            DoDeserialize(propertyValue, (JsonObject)valueToken);
                                            break;
                                        case JsonObjectType.Array:
                                            // Array items are added to whatever the list already
                                            // holds, so loading twice into the same object doubles
                                            // them. The item type comes from the list's options
                                            // attribute, or else from the list's IList<T>.
                                            if (propertyValue is IList list)
                                            {
                                                // Attributes are read from the list's runtime type,
                                                // not from the declared property type.
                                                var collectionAttributes = BranoMex.SDK.TypeHelpers.GetCustomAttributes<BaseXmlAttribute>(propertyValue.GetType(), true);
                                                var listAttribute = GetlistOptionsAttribute(collectionAttributes);
                                                // A list with no ItemType that implements no
                                                // IList<T> gives a null item type, and
                                                // CreateInstance then throws.
                                                var itemType = listAttribute.ItemType ?? list.GetType().GetInterface("IList`1")?.GetGenericArguments()[0];
                                                for (var i = 0; i < ((JsonArray)valueToken).Count; i++)
                                                {
                                                    // Entries that are not objects, such as numbers or
                                                    // nulls, still add a fresh default item, so the list
                                                    // grows by exactly the array's length.
                                                    var item = Activator.CreateInstance(itemType);
                                                    if (((JsonArray)valueToken)[i] is JsonObject)
                                                        DoDeserialize(item, (JsonObject)((JsonArray)valueToken)[i]);
                                                    list.Add(item);
                                                }
                                            }
                                            break;
                                    }

                                }
                                else
                                if (valueToken.Type == JsonObjectType.Number)
                                    // The write side puts out every other number type, nullable
                                    // ones included, as a number.
                                    propertyValue = Convert.ChangeType(((JsonNumber)valueToken).Value, 
                                        Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType, CultureInfo.InvariantCulture);
                                else
                                    throw new Exception(String.Format("Unexpected property of type {0} in property {1}.", 
                                        property.PropertyType.Name, name));
                                break;
                            }
                    }
                    // A reused nested object is also assigned back to its own property; a
                    // read-only property is filled only in place, through the object or list it
                    // already holds.
                    if (propertyValue != null && property.CanWrite)
                    {
                        property.SetValue(@object, propertyValue, null);
                    }
                }
        }

        /// <summary>
        /// The object must not be null, since DoSerialize reads its type.
        /// </summary>
        public string SerializeString(object @object)
        {
            var jsonObject = new JsonObject();
            DoSerialize(@object, jsonObject);
            int f;
            // Only the values are sorted: the top-level keys keep the order DoSerialize added them
            // in, while each object below them is ordered by AlphaSort.
            for (f = jsonObject.Count - 1; f >= 0; --f)
                DoSort(jsonObject.GetValue(f));
            var result = new StringBuilder(128);
            var writer = new JsonWriter(result, true);
            jsonObject.Serialize(writer);
            return result.ToString();
        }

        /// <summary>
        /// Parsing ends before any property is set, so the object is only changed once the whole
        /// text has been read into the tree; an exception while filling leaves earlier properties
        /// already set.
        /// </summary>
        public void DeserializeString(object @object, string source)
        {
            var jsonObject = new JsonObject();
            var tokenizer = new JsonTokenizer(source);
            jsonObject.Deserialize(tokenizer);
            DoDeserialize(@object, jsonObject);
        }

        public void Serialize(object @object, System.IO.Stream destination)
        {
            // The whole text is built before anything is written to the destination stream.
            var text = SerializeString(@object);
            StreamHelpers.Utf8StringToStream(text, destination);
        }

        public void Serialize(object @object, string filename)
        {
            // FileMode.Create truncates an existing file before the object is serialized, so an
            // exception while serializing leaves the file empty.
            using (var file = new System.IO.FileStream(filename, System.IO.FileMode.Create))
                Serialize(@object, file);
        }

        public void Deserialize(object @object, System.IO.Stream source)
        {
            string text = StreamHelpers.StreamToUtf8String(source);
            DeserializeString(@object, text);
        }

        public void Deserialize(object @object, string filename)
        {
            // Opened read-only with shared reading, so other readers can hold the file at the same
            // time; the file must already exist.
            using (var file = new System.IO.FileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                Deserialize(@object, file);
        }
    }
}
