/*
 * Turns an object graph into JSON text and back by reflecting over its properties, guided by
 * attributes on types and properties. SerializeString walks the object with DoSerialize, which
 * turns each readable property into a key and recurses into nested objects and enumerables; DoSort
 * then reorders the nested objects before JsonWriter renders the text. DeserializeString parses
 * the text into a JsonObject, and DoDeserialize copies values onto an object the caller already
 * created, recursing into nested objects and lists. Both directions use the same helpers for
 * skipping properties, naming keys and mapping values, so they agree on key names. The stream and
 * file overloads only add UTF-8 conversion and file handling around the two string methods.
 */
using System;
using System.Reflection;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;
using BranoMex.SDK.Json;
using BranoMex.SDK.Helpers;
using BranoMex.DataAbstract.Xml;

namespace BranoMex.DataAbstract.Json
{
    /// <summary>
    /// Reflection-based JSON serializer. Output leaves out default and empty values, and keys
    /// are sorted. Input only assigns properties whose key is present, so absent keys keep the
    /// target's current values.
    /// </summary>
    public class AdvancedJsonSerializer
    {
        /// <summary>
        /// DoSerialize compares a number with its default only when both fall in the same group.
        /// This is the signed group, compared as Int64, so a long default of 0 and an int value of
        /// 0 count as equal.
        /// </summary>
        bool IsInt(object value)
        {
            return value is Int64 || value is Int32 || value is Int16 || value is SByte || value is IntPtr;
        }

        /// <summary>
        /// Unsigned counterpart of IsInt; members of this group compare through UInt64.
        /// </summary>
        bool IsUInt(object value)
        {
            return value is UInt64 || value is UInt32 || value is UInt16 || value is Byte || value is UIntPtr;
        }

        /// <summary>
        /// Floating-point and decimal group, compared as double, so a decimal default of 1.5 and a
        /// float value of 1.5f count as equal.
        /// </summary>
        bool IsFloat(object value)
        {
            return value is float || value is double || value is decimal;
        }

        /// <summary>
        /// Ordering used by DoSort. Entries whose value is an object or array come before scalar
        /// entries. Within each of those two groups, a key equal to "Name" in any case goes first,
        /// and the rest follow case-insensitive invariant order. Example: keys b:1, Name:"x", a:{}
        /// sort as a, Name, b.
        /// </summary>
        int AlphaSort(KeyValuePair<JsonBaseObject,JsonBaseObject> l,KeyValuePair<JsonBaseObject,JsonBaseObject> r)
        {
            bool isleftcontainer = (l.Value.Type == JsonObjectType.Object) || (l.Value.Type == JsonObjectType.Array);
            bool isrightcontainer =  r.Value.Type == JsonObjectType.Object || r.Value.Type == JsonObjectType.Array;

            if (isleftcontainer && !isrightcontainer)
                return -1;

            if (!isleftcontainer && isrightcontainer)
                return 1;

            // A key that isn't a JsonString compares as null, and String.Compare puts null before
            // any string.
            string left = (l.Key.Type != JsonObjectType.String ? null : (l.Key as JsonString).Value );
            string right = (r.Key.Type != JsonObjectType.String ? null : (r.Key as JsonString).Value );

            if (String.Compare(left, "Name", StringComparison.InvariantCultureIgnoreCase) == 0)
                return -1;

            if (String.Compare(right, "Name", StringComparison.InvariantCultureIgnoreCase) == 0)
                return 1;

            return String.Compare(left, right, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Sorts an object's entries with AlphaSort, then recurses into each value, so every object
        /// below the starting point ends up sorted. Arrays keep their item order and only have
        /// their items visited. Scalars end the recursion.
        /// </summary>
        private void DoSort(JsonBaseObject @object)
        {
            if (@object is JsonObject)
            {
               Comparison<KeyValuePair<JsonBaseObject,JsonBaseObject>> c = AlphaSort;
               (@object as JsonObject).Sort(c);

               for (int i = 0; i <= (@object as JsonObject).Count -1;i++)
                 DoSort((@object as JsonObject).GetValue(i));
            }
            else if (@object is JsonArray)
            {
               for (int i = 0; i <= (@object as JsonArray).Count -1;i++)
                 DoSort((@object as JsonArray)[i]);
            }
        }

        /// <summary>
        /// Returns the first JsonValueMapAttribute among the attributes, or null when there is none
        /// or the list itself is null.
        /// </summary>
        protected static JsonValueMapAttribute GetValueMap(IEnumerable<BaseXmlAttribute> attributes)
        {
            if (attributes != null)
            {
                using (var enumerator = attributes.GetEnumerator())
                {
                    if (enumerator != null)
                    {
                        while (enumerator.MoveNext())
                        {
                            var mapAttribute = enumerator.Current as JsonValueMapAttribute;
                            if (mapAttribute != null)
                                return mapAttribute;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first XmlListOptionsAttribute found. When there is none, it builds a new one
        /// from the fixed settings below, so callers never get null.
        /// </summary>
        protected static XmlListOptionsAttribute GetlistOptionsAttribute(IEnumerable<BaseXmlAttribute> attributes)
        {
            if (attributes != null)
            {
                using (var enumerator = attributes.GetEnumerator())
                {
                    if (enumerator != null)
                    {
                        while (enumerator.MoveNext())
                        {
                            var attribute = enumerator.Current as XmlListOptionsAttribute;
                            if (attribute != null)
                                return attribute;
                        
                        }
                    }
                }
            }

            return new XmlListOptionsAttribute(null,XmlListGroupingOptions.GroupUnderRoot, "Items",XmlItemNamingOptions.PreserveClassName,"Item",false);
        }
        
        /// <summary>
        /// Collects the names carried by XmlSkip attributes on a type. DoSerialize matches them
        /// against raw property names, ignoring case and before any rename. Because the comparer
        /// ignores case, two XmlSkip names differing only in casing make Add throw.
        /// </summary>
        protected static IDictionary<string, object> ListPropertiesToIgnore (IEnumerable<BaseXmlAttribute> attributes) {
            var ignoreps = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

            if (attributes != null)
            {            
                using (var enumerator = attributes.GetEnumerator())
                {
                    if (enumerator != null)
                    {
                        while (enumerator.MoveNext())
                        {
                            var attribute = enumerator.Current as XmlSkip;
                            if (attribute != null)
                                ignoreps.Add(attribute.Name, null);
                        }
                    }
                }
            }

            return ignoreps;
        }
        
        /// <summary>
        /// Chooses the JSON key. A JsonSkipRename attribute makes every XmlRename be ignored;
        /// otherwise the first XmlRename gives the key. Failing both, the property name is used, or
        /// the type name when no property is passed. Anything from a backtick on is cut, so a
        /// generic type name "List`1" becomes "List".
        /// </summary>
        protected static string GetSerializationName(Type type, PropertyInfo propertyInfo, IEnumerable<BaseXmlAttribute> attributes)
        {
            bool DoConventionalLookUp = true;

            if (attributes != null)
            {
                using (var enumerator = attributes.GetEnumerator())
                {
                    if (enumerator != null)
                    {
                        while (enumerator.MoveNext())
                        {
                            var propertyName = enumerator.Current as JsonSkipRename;
                            if (propertyName != null) {
                                DoConventionalLookUp = false;
                                break;  
                            }
                        }
                    }
                }
            }

            if (DoConventionalLookUp && attributes != null)
            {
                using (var enumerator = attributes.GetEnumerator())
                {
                    if (enumerator != null)
                    {
                        while (enumerator.MoveNext())
                        {
                            var propertyName = enumerator.Current as XmlRename;
                            if (propertyName != null)
                                return propertyName.Name;
                        }
                    }
                }
            }
            
            string typename;
            
            if (propertyInfo != null)
               typename = propertyInfo.Name;
            else                
                typename = type.Name;

            int p = typename.IndexOf('`');
          
            if (p >= 0)
                typename = typename.Substring(0,p);
            
            return typename;
        }
        
        /// <summary>
        /// True when any XmlSkip attribute sits on the member, whatever name it carries; both
        /// DoSerialize and DoDeserialize skip such a property.
        /// </summary>
        protected static bool IncludesIgnoreAttribute(IEnumerable<BaseXmlAttribute> attributes)
        {
            if (attributes != null)
            {
                using (var enumerator = attributes.GetEnumerator())
                {
                    if (enumerator != null)
                    {
                        while (enumerator.MoveNext())
                        {
                            var ignoreProperty = enumerator.Current as XmlSkip;
                            if (ignoreProperty != null)
                                return true;
                        }
                    }
                }
            }
            
            return false;
        }
        
        /// <summary>
        /// Gives the value a property is compared against before it is written. This is the first
        /// DefaultValueAttribute's value, else the zero value of a value type, else null. For a
        /// Nullable&lt;T&gt; property, Activator.CreateInstance yields null, so its default is
        /// null.
        /// </summary>
        protected static object GetDefaultValueForProperty(PropertyInfo property)
        {
            var attributes = property.GetCustomAttributes(typeof(DefaultValueAttribute), true);
            if (attributes != null && attributes.Length > 0 && attributes[0] != null)
                return (attributes[0] as DefaultValueAttribute).Value;

            var propertyType = property.PropertyType;
            return propertyType.IsValueType ? Activator.CreateInstance(propertyType) : default(object);
        }

        protected void DoSerialize(object @object, JsonObject jsonObject)
        {
            Type type = @object.GetType();

            // Type-level attributes serve two steps: XmlSkip names remove properties by name here,
            // and XmlDynamicAttribute entries are appended after all properties.
            IEnumerable<BaseXmlAttribute> fieldmapattributes = TypeHelpers.GetCustomAttributes<BaseXmlAttribute>(type, true);
            IDictionary<string, object> ignoreps = ListPropertiesToIgnore(fieldmapattributes);

            // GetProperties returns an array, which implements ICollection<PropertyInfo>, so this
            // pattern binds the properties.
            if (type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) is ICollection<PropertyInfo> properties)
            {
                using (var enumerator = properties.GetEnumerator())
                {
                    if (enumerator != null)
                    {
                        while (enumerator.MoveNext())
                        {
                            var property = enumerator.Current;

                            if (ignoreps.ContainsKey(property.Name))
                                continue;
                            else
                            {

                                // Indexers need arguments to be read, so they have no single value
                                // to write.
                                if (property.GetIndexParameters().Length > 0)
                                    continue;

                                var getterMethod =  property.GetGetMethod(true);
                                // Non-public properties are fetched so internal ones can be
                                // written; getters that are neither public nor internal are
                                // skipped.
                                if (getterMethod == null || (!getterMethod.IsPublic && !getterMethod.IsAssembly))
                                    continue;

                                IEnumerable<BaseXmlAttribute> attributes = MemberInfoHelpers.GetCustomAttributes<BaseXmlAttribute>(property, true);

                                if (IncludesIgnoreAttribute(attributes))
                                    continue;

                                var value = property.GetValue(@object, null);

                                var name = new JsonString(GetSerializationName(property.DeclaringType, property, attributes));


                                // Strings and value types, nullable ones included, are written as
                                // scalars in this branch; every other type is treated as an object
                                // or collection below.
                                if (property.PropertyType.IsValueType || property.PropertyType == typeof(string))
                                {
                                    // A null here, from a null string or a nullable with no value,
                                    // writes nothing.
                                    if (value != null)
                                    {
                                        var defaultValue = GetDefaultValueForProperty(property);
                                        var map = GetValueMap(attributes);

                                        // A mapped value is written even when it equals the
                                        // default, as the map's text for value.ToString().
                                        if (map != null)
                                        {
                                            jsonObject.Add(name, new JsonString(map.MapToJson(value.ToString())));
                                            continue;
                                        }

                                        switch (property.PropertyType)
                                        {
                                            case Type _ when property.PropertyType == typeof(string):
                                            string s = value.ToString();

                                            // Empty strings are left out as well as null ones, so
                                            // on reading back the property keeps whatever value
                                            // the target already held.
                                            if (!(String.IsNullOrEmpty(s)))
                                              jsonObject.Add(name, new JsonString(s));

                                            break;

                                            case Type _ when property.PropertyType == typeof(bool):
                                            // A bool is written only when it differs from its
                                            // default, as a JSON true or false literal. With no
                                            // DefaultValueAttribute the default is false, so only
                                            // true values appear.
                                            if ((Boolean)defaultValue != (Boolean)value)
                                            {
                                                if ((Boolean)value)
                                                    jsonObject.Add(name, new JsonTrue());
                                                else
                                                    jsonObject.Add(name, new JsonFalse());
                                            }

                                            break;

                                            default:
                                            // Enums are compared with their default as Int64 and
                                            // written by name via ToString, the text Enum.Parse
                                            // reads back on input.
                                            if (property.PropertyType.IsEnum)
                                            {
                                                if (System.Convert.ToInt64(defaultValue) != System.Convert.ToInt64(value))
                                                   jsonObject.Add(name, new JsonString(value.ToString()));
                                            }
                                            else
                                            {
                                                // Numbers are left out when equal to their default;
                                                // any other, zero included, is written.
                                                if (IsFloat(defaultValue) && IsFloat(value))
                                                {
                                                    if (System.Convert.ToDouble(defaultValue) == System.Convert.ToDouble(value))
                                                        continue;
                                                }

                                                // Example: an int with [DefaultValue(5)] is omitted
                                                // at 5 and written at 0. A default from another
                                                // group, such as an int DefaultValue on a double
                                                // property, matches none of these checks, so the
                                                // value is always written. The same holds for a
                                                // nullable number, whose default is null.
                                                if (IsInt(defaultValue) && IsInt(value))
                                                {
                                                    if (System.Convert.ToInt64(defaultValue) == System.Convert.ToInt64(value))
                                                        continue;
                                                }

                                                if (IsUInt(defaultValue) && IsUInt(value))
                                                {
                                                    if (System.Convert.ToUInt64(defaultValue) == System.Convert.ToUInt64(value))
                                                        continue;
                                                }

                                      
                                                // JsonNumber receives the boxed value as it is.
                                                // Value types outside the three groups, such as
                                                // DateTime or char, also reach this line whenever
                                                // they are not null.
                                                jsonObject.Add(name, new JsonNumber(value));
                                            }

                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    if (value != null)
                                    {
                                        // Any enumerable other than a string (strings were handled
                                        // above) becomes an array with one object per item. A null
                                        // item still adds an empty object, so item count and
                                        // positions are kept, and an array with no items is left
                                        // out.
                                        if (value is IEnumerable)
                                        {
                                            var jsonValue = new JsonArray();

                                            // A fresh enumerator starts before the first item,
                                            // so it needs no Reset, which compiler-generated
                                            // iterators refuse.
                                            var enumerator2 = (value as IEnumerable).GetEnumerator();

                                            while (enumerator2.MoveNext())
                                            {
                                                var child = new JsonObject();


                                                if (enumerator2.Current != null)
                                                    DoSerialize(enumerator2.Current, child);
                         
                                                jsonValue.Add(child);
                                            }
                                            
                                            if (jsonValue.Count > 0)
                                                jsonObject.Add(name, jsonValue);
                                        }
                                        else
                                        {
                                            // A nested object that produced no keys is dropped, so
                                            // an object whose properties were all left out doesn't
                                            // appear at all.
                                            var child = new JsonObject();

                                            DoSerialize(value, child);

                                            if (child.Count != 0)
                                                jsonObject.Add(name, child);
                                        }
                                    }
                                }
                            }
                        }
                    }

                }
            }

            if (fieldmapattributes != null)
            {
                using (var enumerator = fieldmapattributes.GetEnumerator())
                {
                    if (enumerator != null)
                    {
                        while (enumerator.MoveNext())
                        {
                            var dma = enumerator.Current as XmlDynamicAttribute;
                            if (dma != null)
                            {
                                // Value is read only after TargetObject points at the object being
                                // written; a null or empty Value adds no key.
                                dma.TargetObject = @object;

                                if (!String.IsNullOrEmpty(dma.Value))
                                  jsonObject.Add(new JsonString(dma.Name), new JsonString(dma.Value));
                            }
                        }
                    }
                }
            }
        }

        protected void DoDeserialize(object @object, JsonObject jsonObject)
        {
            Type type = @object.GetType();

            var properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) as ICollection<PropertyInfo>;
            if (properties != null)
            {
                using (var enumerator = properties.GetEnumerator())
                {
                    if (enumerator != null)
                    {
                        while (enumerator.MoveNext())
                        {
                            var property = enumerator.Current;

                            var getterMethod =  property.GetGetMethod(true);
                            if (getterMethod == null || (!getterMethod.IsPublic && !getterMethod.IsAssembly))
                                continue;

                            IEnumerable<BaseXmlAttribute> attributes = MemberInfoHelpers.GetCustomAttributes<BaseXmlAttribute>(property, true);

                            if (IncludesIgnoreAttribute(attributes))
                                continue;

                            string name = GetSerializationName(property.DeclaringType, property, attributes);

                            // An absent key leaves the property untouched, so a partial JSON text
                            // updates only the properties it names.
                            var tokenindex = jsonObject.IndexOfTextKey(name);
                            if (tokenindex == -1)
                                continue;

                            JsonBaseObject token = jsonObject.GetValue(tokenindex);
                            object value = null;
                            var map = GetValueMap(attributes);

                            // A mapped value is written as the mapped text of value.ToString()
                            // whatever its type, so the text is mapped back and then read as the
                            // property's type.
                            if (map != null && token.Type == JsonObjectType.String && !property.PropertyType.IsEnum)
                            {
                                string text = map.MapFromJson((token as JsonString).Value);
                                if (text != null)
                                    value = System.Convert.ChangeType(text, Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType);
                            }
                            else
                            switch (property.PropertyType)
                            {
                                case Type _ when property.PropertyType == typeof(string):
                                   // A token of another kind, null included, leaves the string
                                   // property as it was.
                                   if (token.Type == JsonObjectType.String)
                                   {
                                      value = (token as JsonString).Value;
                                   }
                                break;

                                // The number is read as decimal and cast, so the fraction is cut
                                // toward zero: 2.9 gives 2 and -2.9 gives -2. A value outside the
                                // target range, such as -1 for uint, throws OverflowException.
                                case Type _ when property.PropertyType == typeof(uint):
                                if (token.Type == JsonObjectType.Number)
                                      value = (uint)(token as JsonNumber).AsDecimal;
                                break;

                                case Type _ when property.PropertyType == typeof(int):
                                if (token.Type == JsonObjectType.Number)
                                      value = (int)(token as JsonNumber).AsDecimal;
                                break;

                                case Type _ when property.PropertyType == typeof(bool):

                                      // Any other token, such as a number or null, sets nothing,
                                      // and the property keeps its value.
                                      if (token.Type == JsonObjectType.False)
                                          value = false;
                                      else
                                         if (token.Type == JsonObjectType.True)
                                             value = true;
                                break;

                                default:

                                if (property.PropertyType.IsEnum)
                                {
                                    if (token.Type == JsonObjectType.String)
                                    {
                                        string valueStr = (token as JsonString).Value;

                                        // The map is applied to enum text before parsing. Parsing
                                        // ignores case, and text naming no member throws
                                        // ArgumentException. A numeric token is not read into an
                                        // enum.
                                        if (map != null)
                                            valueStr = map.MapFromJson(valueStr);

                                        if (!(String.IsNullOrEmpty(valueStr)))
                                           value = Enum.Parse(property.PropertyType, valueStr, true);
                                    }
                                }
                                else
                                {
                                    // Value types other than string, int, uint, bool, enum and
                                    // numbers throw here. That includes DateTime, which
                                    // serialization can write.
                                    if (property.PropertyType.IsClass || property.PropertyType.IsInterface)
                                    {
                                        // A scalar token for a class or interface property is
                                        // skipped, leaving the property unchanged.
                                        if (token.Type != JsonObjectType.Object && token.Type != JsonObjectType.Array)
                                            continue;

                                        // The instance already held by the property is reused, so
                                        // nested data merges into it. A read-only property that
                                        // already holds an instance can therefore still be filled.
                                        value = property.GetValue(@object, null);

                                        if (value == null)
                                        {

                                            // Only a missing instance needs the setter, so a null
                                            // read-only property throws DAException. Otherwise a
                                            // new instance is made through the type's
                                            // parameterless constructor.
                                            if (!property.CanWrite)
                                                throw new DAException("Cannot write property " + property.Name);

                                            value = Activator.CreateInstance(property.PropertyType);
                                        }
                                        switch  (token.Type)
                                        {
                                            case JsonObjectType.Object:
                                                DoDeserialize(value, (JsonObject)token);
                                            break;
                                            case JsonObjectType.Array:
                                                // Items are appended without clearing the list
                                                // first, so a list that already has items keeps them
                                                // and gains the new ones after. An array token on a
                                                // property that isn't an IList is ignored.
                                                if (value is IList)
                                                {
                                                    var fli = TypeHelpers.GetCustomAttributes<BaseXmlAttribute>(value.GetType(), true);     

                                                    var fieldList = GetlistOptionsAttribute(fli);
                                                    // The item type comes from the list type's
                                                    // XmlListOptionsAttribute when it names one, else
                                                    // from the T of the list's IList<T> interface.
                                                    var itemType = fieldList.ItemType ?? value.GetType().GetInterface("IList`1")?.GetGenericArguments()[0];
                                                    var jsonArray = (token as JsonArray);
                      
                                                    for (int i = 0; i <= jsonArray.Count - 1; i++)
                                                    {
                                                          var item = Activator.CreateInstance(itemType);
                                                          // A non-object element still adds a freshly
                                                          // constructed item with no values set.
                                                          if (jsonArray[i] is JsonObject)
                                                              DoDeserialize(item, jsonArray[i] as JsonObject);

                                                          (value as IList).Add(item);
                                                    }
                                                }
                                                break;
                                        }
                                    }
                                    else if (token.Type == JsonObjectType.Number)
                                       // The write side puts out every other number type, nullable
                                       // ones included, as a number.
                                       value = System.Convert.ChangeType((token as JsonNumber).Value, Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType, System.Globalization.CultureInfo.InvariantCulture);
                                    else
                                       throw new Exception(String.Format("Unexpected property of type {0} in property {1}.", property.PropertyType.Name, name));
                                }

                                break;
                            }

                            // A null result, whether from a JSON null, an unmatched token kind or
                            // a branch that read nothing, never clears a property. Read-only
                            // properties are not set here, though nested objects inside them were
                            // already filled above.
                            if (value != null && property.CanWrite)
                                 property.SetValue(@object, value, null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the values of the root's entries are passed to DoSort. The root's own keys
        /// therefore keep reflection's property order followed by dynamic attributes, while every
        /// nested object is sorted.
        /// </summary>
        public string SerializeString(object @object)
        {
            var jo = new JsonObject();
            StringBuilder sb;
            JsonWriter w;

            DoSerialize(@object, jo);
            
            for (int i = 0; i <= jo.Count -1; i++)
               DoSort(jo.GetValue(i));
            
            sb = new StringBuilder(128);

            w = new JsonWriter(sb, true);
            jo.Serialize(w);

            return sb.ToString();
        }

        public void DeserializeString(object @object, string source)
        {
            JsonObject o = new JsonObject();
            JsonTokenizer p = new JsonTokenizer(source);

            // Parsing finishes before any property of the target changes; the target must already
            // be created by the caller.
            o.Deserialize(p);

            DoDeserialize(@object, o);
        }

       public void Serialize(object @object, System.IO.Stream destination)
       {
            // The whole text is built in memory before any byte goes to the stream.
            var jsonText = SerializeString(@object);
            StreamHelpers.Utf8StringToStream(jsonText, destination);
       }

       public void Serialize(object @object, String filename)
       {
             // FileMode.Create replaces the contents of an existing file.
             using (var fs = new FileStream(filename, FileMode.Create))
             {
                  Serialize(@object, fs);
             }
       }

       public void Deserialize(object @object, System.IO.Stream source)
       {
            string jsonText = StreamHelpers.StreamToUtf8String(source);
            DeserializeString(@object, jsonText);
       }
       
       public void Deserialize(object @object, String filename)
       {
             // The file is opened read-only and others may still read it; the using block closes
             // it once loading ends.
             using (var fs = new FileStream(filename, FileMode.Open,FileAccess.Read, FileShare.Read))
             {
                  Deserialize(@object, fs);
             }
       }
    }
}
