/*
 * Converts .NET values to and from a stream. Each value goes, by its declared type and a
 * StreamingFormat, to an abstract per-type Write or Read primitive that a concrete subclass
 * implements for its wire format. An object without its own ISerializable logic is streamed
 * property by property through reflection. Its property list is built once per type, sorted
 * case-insensitively by name and kept in a shared static cache, so writer and reader visit
 * properties in the same order. Other types can be mapped through registered code-first
 * converters, and exceptions are rebuilt from a cached (string, bool) constructor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Globalization;
using BranoMex.SDK.Exceptions;
using BranoMex.SDK.Types;

namespace BranoMex.SDK {
    /// <summary>
    /// Subclasses supply the wire format and the Begin/End framing hooks. This base class decides
    /// which primitive a value goes to and in what order object members are visited. An instance
    /// holds only the optional type factory, while both caches and the converter table are static
    /// and shared by every instance.
    /// </summary>
    public abstract class Serializer {
        /// <summary>
        /// Maps each type to its sorted, filtered property list. Every access takes a lock on this
        /// dictionary. The stored lists are shared by all callers, so they are only read after
        /// being stored.
        /// </summary>
        private static readonly IDictionary<Type, IList<PropertyDefinition>> fComplexTypePropertiesCache = new Dictionary<Type, IList<PropertyDefinition>>(64);

        /// <summary>
        /// Snapshot of one streamable property. Its name, declared type and streaming format are
        /// fixed at construction, and value access goes through the stored PropertyInfo.
        /// </summary>
        private sealed class PropertyDefinition {
            private readonly PropertyInfo _propertyInfo;

            public PropertyDefinition(PropertyInfo propertyInfo) {
                _name = propertyInfo.Name;
                _type = propertyInfo.PropertyType;
                _format = GetStreamingFormat(propertyInfo);
                _propertyInfo = propertyInfo;
            }

            /// <summary>
            /// A StreamAs attribute on the property overrides the format that the property's type
            /// would otherwise imply.
            /// </summary>
            private static StreamingFormat GetStreamingFormat(PropertyInfo propertyInfo) {

                var attribute = TypeHelpers.GetCustomAttribute<StreamAsAttribute>(propertyInfo, false);
                return attribute == null ? GetStreamingFormat(propertyInfo.PropertyType) : attribute.StreamingFormat;
            }

            private static StreamingFormat GetStreamingFormat(Type type) {
                // Arrays take the format of their element type, recursively, so string[] and
                // string[][] both yield UTF8String while int[] yields Default. A plain string
                // yields UTF8String, and every other type yields Default.
                return type.IsArray ? GetStreamingFormat(type.GetElementType()) : type == typeof(string) ? StreamingFormat.UTF8String : StreamingFormat.Default;
            }
            
            public string Name {
                get { return _name; }
                private set { _name = value; }
            }

            public Type Type {
                get { return _type; }
                private set { _type = value; }
            }

            public StreamingFormat Format {
                get { return _format; }
                private set { _format = value; }
            }

            public object GetValue(object obj) {
                return _propertyInfo.GetValue(obj, null);
            }

            public void SetValue(object obj, object value) {
                _propertyInfo.SetValue(obj, value, null);
            }

            private string _name;

            private Type _type;
            private StreamingFormat _format;

            /// <summary>
            /// Ordinal, case-insensitive comparison by name, used to sort the property list. For
            /// properties id, Name and age the order becomes age, id, Name, and both the write path
            /// and the read path depend on this same order.
            /// </summary>
            public static int Comparer(PropertyDefinition x, PropertyDefinition y) {
                return String.Compare(x.Name, y.Name, StringComparison.OrdinalIgnoreCase);
            }
        }
        /// <summary>
        /// Optional factory used by CreateComplexTypeInstance; when it is null, instances come from
        /// TypeManager instead.
        /// </summary>
        private ITypeFactory fTypeFactory;

        public abstract void WriteToStream(Stream stream);
        public abstract void ReadFromStream(Stream stream);

        /// <summary>
        /// Primitive writers, one per supported wire type, implemented by the subclass; the Write
        /// dispatcher below picks among them.
        /// </summary>
        public abstract void WriteGuid(string name, Guid value);
        public abstract void WriteNullableGuid(string name, Guid? value);
        public abstract void WriteXml(string name, XmlNode value);
        public abstract void WriteAnsiString(string name, string value);
        public abstract void WriteWideString(string name, string value);
        public abstract void WriteUtf8String(string name, string value);
        public abstract void WriteInt32(string name, Int32 value);
        public abstract void WriteNullableInt32(string name, Int32? value);
        public abstract void WriteInt64(string name, Int64 value);
        public abstract void WriteNullableInt64(string name, Int64? value);
        public abstract void WriteDateTime(string name, DateTime value);
        public abstract void WriteNullableDateTime(string name, DateTime? value);
        public abstract void WriteBinary(string name, Stream value);
        public abstract void WriteDouble(string name, Double value);
        public abstract void WriteNullableDouble(string name, Double? value);
        public abstract void WriteEnum(string name, Enum value);
        public abstract void WriteNullableEnum(string name, Enum value);
        public abstract void WriteBoolean(string name, Boolean value);
        public abstract void WriteNullableBoolean(string name, Boolean? value);
        public abstract void WriteCurrency(string name, Decimal value);
        public abstract void WriteNullableCurrency(string name, Decimal? value);
        public abstract void WriteDecimal(string name, Decimal value);
        public abstract void WriteNullableDecimal(string name, Decimal? value);

        /// <summary>
        /// Dispatches on the runtime type of the value. A null value gives a null type, which the
        /// overload below turns into an empty object entry through WriteObject, so this overload
        /// cannot record what type a null had.
        /// </summary>
        public void Write(string name, object value, StreamingFormat format) {
            Write(name, value, value == null ? null : value.GetType(), format);
        }

        /// <summary>
        /// Picks exactly one primitive by testing the declared type in a fixed order, and the first
        /// matching branch wins. Variant format is tested before any type. The runtime XmlNode test
        /// catches XML held in an object-typed slot before the later object branch. Enums, arrays
        /// and ComplexType subclasses are tested before the generic-array, object and custom-enum
        /// cases. Each branch casts the value to the type it tested, so the value must actually be
        /// of that type.
        /// </summary>
        public virtual void Write(string name, object value, Type type, StreamingFormat format) {
            // With neither a value nor a type there is nothing to dispatch on, so a null object
            // entry is written.
            if (value == null && type == null) {
                WriteObject(name, null);
                return;
            }
            // Reached only when a value is present but no type was given.
            if (type == null) {
                throw new SerializerException("Unsupported type 'null' passed to Message.Write()");
            }
            // object[] is exempt, so an array of variants still goes to WriteArray, which then
            // receives Variant as its format. Any other type, including string, is written as a
            // single variant.
            if (format == StreamingFormat.Variant && type != typeof(object[])) {
                WriteVariant(name, value);
            }
            else if (type == typeof(Guid)) {
                WriteGuid(name, (Guid)value);
            }
            else if (type == typeof(Guid?)) {
                WriteNullableGuid(name, value as Guid?);
            }
            else if (type == typeof(XmlNode) || (value is XmlNode)) {
                WriteXml(name, (XmlNode)value);
            }
            else if (type == typeof(string)) {
                switch (format) {
                    case StreamingFormat.WideString:
                        WriteWideString(name, (string)value);
                        break;
                    case StreamingFormat.UTF8String:
                    case StreamingFormat.Default:
                        WriteUtf8String(name, (string)value);
                        break;
                    // Any string format other than WideString, UTF8String or Default falls back to
                    // ANSI. Variant never reaches this switch, as both sides handle it first.
                    default:
                        WriteAnsiString(name, (string)value);
                        break;
                }
            }
            else if (type == typeof(Int32)) {
                WriteInt32(name, (Int32)value);
            }
            else if (type == typeof(Int32?)) {
                WriteNullableInt32(name, value as Int32?);
            }
            else if (type == typeof(Int64)) {
                WriteInt64(name, (Int64)value);
            }
            else if (type == typeof(Int64?)) {
                WriteNullableInt64(name, value as Int64?);
            }
            else if (type == typeof(Boolean)) {
                WriteBoolean(name, (Boolean)value);
            }
            else if (type == typeof(Boolean?)) {
                WriteNullableBoolean(name, value as Boolean?);
            }
            else if (type == typeof(DateTime)) {
                WriteDateTime(name, (DateTime)value);
            }
            else if (type == typeof(DateTime?)) {
                WriteNullableDateTime(name, value as DateTime?);
            }
            else if (type == typeof(Double)) {
                WriteDouble(name, (Double)value);
            }
            else if (type == typeof(Double?)) {
                WriteNullableDouble(name, value as Double?);
            }
            else if (type == typeof(decimal)) {
                // Default and Decimal share the decimal primitive, and Currency selects the
                // currency one. Any other format, such as WideString, throws.
                switch (format) {
                    case StreamingFormat.Default:
                    case StreamingFormat.Decimal:
                        WriteDecimal(name, (Decimal)value);
                        break;
                    case StreamingFormat.Currency:
                        WriteCurrency(name, (Decimal)value);
                        break;
                    default:
                        throw new SerializerException("Unsupported streaming format set for Decimal: " + format);
                }
            }
            else if (type == typeof(decimal?)) {
                switch (format) {
                    case StreamingFormat.Default:
                    case StreamingFormat.Decimal:
                        WriteNullableDecimal(name, value as Decimal?);
                        break;
                    case StreamingFormat.Currency:
                        WriteNullableCurrency(name, value as Decimal?);
                        break;
                    default:
                        throw new SerializerException("Unsupported streaming format set for Decimal: " + format);
                }
            }
            else if (type == typeof(Binary) || type == typeof(ApiResult)) {
                WriteBinary(name, (Stream)value);
            }
            else if (type.IsEnum) {
                WriteEnum(name, (Enum)value);
            }
            else if (type.IsArray) {
                WriteArray(name, (Array)value, format);
            }
            else if (typeof(ComplexType).IsAssignableFrom(type)) {
                WriteComplex(name, (ComplexType)value);
            }
            else if (typeof(ServerException).IsAssignableFrom(type)) {
                WriteObject(name, value);
            }
            else if  (IsGenericArray(type)) { 
                WriteGenericArray(name, (IList)value, format);
            }
            else if (type == typeof(object))
            {
                WriteVariant(name, value);

            }
            else if (typeof (ICustomEnum).IsAssignableFrom(type)) {
                WriteCustomEnum(name, (ICustomEnum) value);
            }
            else if (CodeFirstTypeConverters.ContainsKey(type)) {
                object converted = null;
                var converter = CodeFirstTypeConverters[type];
                try {
                    converted = value == null ? null : converter.Converter.ConvertToSupportedType(value);
                }
                catch (Exception ex) {
                    throw new SerializerException(String.Format("Error converting value '{0}' from '{1}' to {2}': {3}", value, TypeHelpers.GetTypeName(type), type.FullName, ex.Message), ex);
                }
                Write(name, converted, converter.SupportedType, format);
            }
            else {
                throw new SerializerException(String.Format("Unsupported type '{0}' passed to Message.Write('{{name}}')", TypeHelpers.GetTypeName(type)));
            }
        }

        /// <summary>
        /// True when the type lists IArrayType among the interfaces it implements. The IArrayType
        /// interface itself does not match, because its own GetInterfaces result does not contain
        /// it.
        /// </summary>
        private static bool IsGenericArray(Type type) {
            var ifaces = type.GetInterfaces();
            if (ifaces != null) {
                foreach (var iface in ifaces) {
                    if (iface == typeof(IArrayType)) {
                        return true;
                    }
                }
            }

            return false;
        }


        /// <summary>
        /// Registrations keyed by the user-facing type. The table is static, so every serializer in
        /// the process sees the same registrations, and the property below exposes it directly for
        /// adding entries.
        /// </summary>
        private static Dictionary<Type, CodeFirstTypeConverterRegistration> fCodeFirstTypeConverters = new Dictionary<Type, CodeFirstTypeConverterRegistration>();

        public static Dictionary<Type, CodeFirstTypeConverterRegistration> CodeFirstTypeConverters
        {
            get { return fCodeFirstTypeConverters; }
        }

        public abstract void WriteArray(string name, Array value, StreamingFormat format);
        /// <summary>
        /// Primitive readers matching the writers above; Read picks among them.
        /// </summary>
        public abstract Guid ReadGuid(string name);
        public abstract Guid? ReadNullableGuid(string name);
        public abstract XmlNode ReadXml(string name);
        public abstract string ReadAnsiString(string name);
        public abstract string ReadWideString(string name);
        public abstract string ReadUtf8String(string name);
        public abstract Int32 ReadInt32(string name);
        public abstract Int32? ReadNullableInt32(string name);
        public abstract Int64 ReadInt64(string name);
        public abstract Int64? ReadNullableInt64(string name);
        public abstract Double ReadDouble(string name);
        public abstract Double? ReadNullableDouble(string name);
        public abstract Enum ReadEnum(string name, Type type);
        public abstract Enum ReadNullableEnum(string name, Type type);
        public abstract Boolean ReadBoolean(string name);
        public abstract Boolean? ReadNullableBoolean(string name);
        public abstract Decimal ReadCurrency(string name);
        public abstract Decimal? ReadNullableCurrency(string name);
        public abstract Decimal ReadDecimal(string name);
        public abstract Decimal? ReadNullableDecimal(string name);
        public abstract DateTime ReadDateTime(string name);
        public abstract DateTime? ReadNullableDateTime(string name);
        public abstract Binary ReadBinary(string name);
        public abstract Array ReadArray(string name, Type type, StreamingFormat format);
        /// <summary>
        /// Variant primitives, used when the format is Variant or when the declared type is object.
        /// </summary>
        public abstract void WriteVariant(string name, object value);
        public abstract object ReadVariant(string name);


        public abstract void WriteCustomEnum(string name, ICustomEnum value);
        public abstract ICustomEnum ReadCustomEnum(string name);
        
        /// <summary>
        /// Mirror of Write: it tests the requested type in nearly the same order and returns the
        /// matching primitive's result, boxed as object. It can dispatch only on the requested
        /// type, so the XmlNode branch matches the exact XmlNode type only. Callers must pass the
        /// same type and format that were used for writing, or a different primitive will read the
        /// data.
        /// </summary>
        public object Read(string name, Type type, StreamingFormat format) {
            // Same exemption as in Write: object[] with Variant format is read through ReadArray,
            // which receives Variant as its format.
            if (format == StreamingFormat.Variant && type != typeof(object[])) {
                return ReadVariant(name);
            }
            if (type == typeof(Guid)) {
                return ReadGuid(name);
            }
            if (type == typeof(Guid?)) {
                return ReadNullableGuid(name);
            }
            if (type == typeof(XmlNode)) {
                return ReadXml(name);
            }
            if (type == typeof(string)) {
                switch (format) {
                    case StreamingFormat.WideString:
                        return ReadWideString(name);
                    case StreamingFormat.UTF8String:
                    case StreamingFormat.Default:
                        return ReadUtf8String(name);
                    case StreamingFormat.Variant:
                        throw new SerializerException("Variant streaming format is not supported for string values");
                    default:
                        return ReadAnsiString(name);
                }
            }
            if (type == typeof(Int32)) {
                return ReadInt32(name);
            }
            if (type == typeof(Int32?)) {
                return ReadNullableInt32(name);
            }
            if (type == typeof(Int64)) {
                return ReadInt64(name);
            }
            if (type == typeof(Int64?)) {
                return ReadNullableInt64(name);
            }
            if (type == typeof(Boolean)) {
                return ReadBoolean(name);
            }
            if (type == typeof(Boolean?)) {
                return ReadNullableBoolean(name);
            }
            if (type == typeof(DateTime)) {
                return ReadDateTime(name);
            }
            if (type == typeof(DateTime?)) {
                return ReadNullableDateTime(name);
            }
            if (type == typeof(Double)) {
                return ReadDouble(name);
            }
            if (type == typeof(Double?)) {
                return ReadNullableDouble(name);
            }
            if (type == typeof(decimal)) {
                switch (format) {
                    case StreamingFormat.Default:
                    case StreamingFormat.Decimal:
                        return ReadDecimal(name);
                    case StreamingFormat.Currency:
                        return ReadCurrency(name);
                    default:
                        throw new SerializerException("Unsupported streaming format set for Decimal: " + format);
                }
            }
            if (type == typeof(decimal?)) {
                switch (format) {
                    case StreamingFormat.Default:
                    case StreamingFormat.Decimal:
                        return ReadNullableDecimal(name);
                    case StreamingFormat.Currency:
                        return ReadNullableCurrency(name);
                    default:
                        throw new SerializerException("Unsupported streaming format set for Decimal: " + format);
                }
            }
            if (type == typeof(Binary)) {
                return ReadBinary(name);
            }
            if (type.IsEnum) {
                return ReadEnum(name, type);
            }
            if (type.IsArray) {
                return ReadArray(name, type, format);
            }
            // ComplexType is tested before generic arrays and object, in the same order as in
            // Write, so a value reaches the matching primitive on both sides.
            if (typeof(ComplexType).IsAssignableFrom(type)) {
                return ReadComplex(name, type);
            }
            if (IsGenericArray(type)) {
                return ReadGenericArray(name, type, format);
            }
            if (type == typeof(object))
            {
                return ReadVariant(name);
            }
            if (typeof (ICustomEnum).IsAssignableFrom(type)) {
                 // ReadCustomEnum is given only the name, not the requested type.
                 return ReadCustomEnum(name);
            }
            // The raw value is first read as the converter's supported type, through this same
            // method, and only then converted back. A null raw value is returned as null without
            // calling the converter.
            if (CodeFirstTypeConverters.ContainsKey(type)) {
                var converter = CodeFirstTypeConverters[type];
                var raw = Read(name, converter.SupportedType, format);
                object result;
                try {
                    result = raw == null ? null : converter.Converter.ConvertFromSupportedType(raw);
                }
                catch (Exception ex) {
                    throw new SerializerException(String.Format("Error converting value '{0}' from '{1}' to {2}': {3}", raw, TypeHelpers.GetTypeName(type), type.FullName, ex.Message), ex);
                }
                return result;
            }
            throw new SerializerException(String.Format("Unsupported type '{0}' passed to Message.Read('{{name}}')", TypeHelpers.GetTypeName(type)));
        }

        /// <summary>
        /// Framing hooks implemented by the subclass. WriteObject and ReadObject call the Begin
        /// hook before the members and the End hook after them. WriteComplex and ReadComplex do the
        /// same only when their Begin hook returns true.
        /// </summary>
        protected abstract void BeginWriteObject(string name, object value);
        protected abstract void EndWriteObject();

        protected abstract bool BeginWriteComplex(string name, ComplexType value);
        protected abstract void EndWriteComplex(ComplexType value);
        protected abstract object BeginReadObject(string name, Type type);
        protected abstract void EndReadObject();

        protected abstract bool BeginReadComplex(string name, Type type, out ComplexType value);
        protected abstract void EndReadComplex();

        /// <summary>
        /// Turns a class name into a new ComplexType, preferring the configured TypeFactory and
        /// otherwise using TypeManager. The TypeManager result is cast to ComplexType, so any other
        /// instance throws InvalidCastException.
        /// </summary>
        protected ComplexType CreateComplexTypeInstance(string className) {
            return fTypeFactory == null ? (ComplexType)TypeManager.CreateInstance(className) : fTypeFactory.CreateComplex(className);
        }

        private void WriteSerializableObjectData(ISerializable value) {
            value.Write(this);
        }

        private void WriteComplexObjectData(ComplexType value) {
            value.WriteComplex(this);
        }

        /// <summary>
        /// Streams every cached property of the value's runtime type in sorted order, passing each
        /// property's declared type and format. So dispatch in Write depends on how the property is
        /// declared, not on the value it holds.
        /// </summary>
        private void WriteGenericObjectData(object value) {
            var properties = GetSortedPropertiesList(value.GetType());
            for (var i = 0; i < properties.Count; i++) {
                var property = properties[i];
                Write(property.Name, property.GetValue(value), property.Type, property.Format);
            }
        }
        
        /// <summary>
        /// Writes only the members, with no framing, and a null value writes nothing. An
        /// ISerializable value writes itself entirely, and reflection is used only when the value
        /// does not implement that interface.
        /// </summary>
        public void WriteObjectData(object value) {
            if (value == null) {
                return;
            }

            var serializable = value as ISerializable;
            if (serializable != null) {
                WriteSerializableObjectData(serializable);
            }
            else {
                WriteGenericObjectData(value);
            }
        }

        /// <summary>
        /// Frames the members between BeginWriteObject and EndWriteObject. For a null value only
        /// BeginWriteObject is called, so the subclass's Begin hook alone records the null.
        /// </summary>
        public void WriteObject(string name, object value) {
            BeginWriteObject(name, value);
            if (value == null) {
                return;
            }
            WriteObjectData(value);
            EndWriteObject();
        }

        /// <summary>
        /// The members and EndWriteComplex follow only when BeginWriteComplex returns true and the
        /// value is not null. Otherwise the Begin hook is the only output for this entry.
        /// </summary>
        public void WriteComplex(string name, ComplexType value) {
            var skipProperties = BeginWriteComplex(name, value);
            if (skipProperties && value != null) {
                WriteComplexObjectData(value);
                EndWriteComplex(value);
            }
        }

        /// <summary>
        /// Caches the (string, bool) constructor found for each exception type; every access is
        /// locked on the dictionary itself.
        /// </summary>
        private static readonly IDictionary<Type, ConstructorInfo> fExceptionConstructorCache = new Dictionary<Type, ConstructorInfo>(64);

        /// <summary>
        /// Returns the public instance constructor taking (string, bool), or null. The first lock
        /// serves the fast path. The second repeats the lookup before scanning, so two threads
        /// cannot both Add the same type. A type with no such constructor is not cached, so it is
        /// scanned again on every call.
        /// </summary>
        private static ConstructorInfo GetExceptionConstructor(Type type) {
            ConstructorInfo constructorInfo;
            lock (fExceptionConstructorCache) {
                if (fExceptionConstructorCache.TryGetValue(type, out constructorInfo)) {
                    return constructorInfo;
                }
            }
            lock (fExceptionConstructorCache) {
                if (fExceptionConstructorCache.TryGetValue(type, out constructorInfo)) {
                    return constructorInfo;
                }
                foreach (var info in type.GetConstructors()) {
                    var parameters = info.GetParameters();
                    if (info.IsPublic && !info.IsStatic && parameters.Length == 2 && parameters[0].ParameterType == typeof (string) && parameters[1].ParameterType == typeof(bool)) {
                        fExceptionConstructorCache.Add(type, info);
                        return info;
                    }
                }
                return null;
            }
        }
        
        /// <summary>
        /// Rebuilds an exception of the given type by invoking its (string, bool) constructor with
        /// the message and the from-server flag. It returns null when the type has no such
        /// constructor or the created object is not an Exception, so callers must handle a null
        /// result.
        /// </summary>
        public virtual Exception ReadException(Type type, string message, bool isFromServer) {
            var constructor = GetExceptionConstructor(type);
            if (constructor == null) {
                return null;
            }
            return constructor.Invoke(BindingFlags.Public | BindingFlags.CreateInstance, null, new object[] { message, isFromServer }, CultureInfo.InvariantCulture) as Exception;
        }

        private void ReadSerializableObjectData(ISerializable value) {
            value.Read(this);
        }

        private void ReadComplexObjectData(ComplexType value) {
            value.ReadComplex(this);
        }

        /// <summary>
        /// Mirrors WriteGenericObjectData: the same cached sorted list makes properties come back
        /// in the order they were written. Each value read is assigned through the property setter.
        /// </summary>
        private void ReadGenericObjectData(object value) {
            var properties = GetSortedPropertiesList(value.GetType());
            for (var i = 0; i < properties.Count; i++) {
                var property = properties[i];
                var nestedValue = Read(property.Name, property.Type, property.Format);
                property.SetValue(value, nestedValue);
            }
        }

        /// <summary>
        /// A null instance reads nothing. An ISerializable instance reads itself, and only other
        /// objects fall back to reflection.
        /// </summary>
        public void ReadObjectData(object value) {
            if (value == null) {
                return;
            }
            var serializable = value as ISerializable;
            if (serializable != null) {
                ReadSerializableObjectData(serializable);
                return;
            }
            ReadGenericObjectData(value);
        }
        
        public object ReadObject(string name, Type type) {
            // BeginReadObject supplies the instance, which may be null. In that case no members
            // are read, but EndReadObject is still called, whereas the write path skips its End
            // hook for null.
            var value = BeginReadObject(name, type);
            ReadObjectData(value);
            EndReadObject();
            return value;
        }

        public ComplexType ReadComplex(string name, Type type) {
            ComplexType value;
            // When BeginReadComplex returns false, the value it produced is returned as is,
            // without reading members or calling EndReadComplex.
            if (!BeginReadComplex(name, type, out value)) {
                return value;
            }
            ReadComplexObjectData(value);
            EndReadComplex();
            return value;
        }

        // use only this method so that the property lists are cached

        private static IList<PropertyDefinition> GetSortedPropertiesList(Type type) {
            IList<PropertyDefinition> result;
            // The first lookup returns an already built list without doing any reflection.
            lock (fComplexTypePropertiesCache) {
                if (fComplexTypePropertiesCache.TryGetValue(type, out result)) {
                    return result;
                }
            }
            // Checked again under the lock because another thread may have added the type between
            // the first lookup and taking the lock. Without the second check, Add would throw
            // on a duplicate key.
            lock (fComplexTypePropertiesCache) {
                if (fComplexTypePropertiesCache.TryGetValue(type, out result)) {
                    return result;
                }
                var properties = new List<PropertyDefinition>();
                // Properties whose declaring type is System.Exception itself are left out, while
                // properties added by an Exception subclass are kept. Properties marked DontStream
                // are also skipped.
                foreach (var info in TypeHelpers.GetAllProperties(type)) {
                    if (info.DeclaringType == typeof(Exception)) {
                        continue;
                    }
                    if (info.IsDefined(typeof(DontStreamAttribute), false)) {
                        continue;
                    }
                    properties.Add(new PropertyDefinition(info));
                }
                // Sorting before the list is stored means every later caller, writer or reader,
                // gets the same order.
                properties.Sort(PropertyDefinition.Comparer);
                fComplexTypePropertiesCache.Add(type, properties);
                return properties;
            }
        }

        public virtual bool RecordStrictOrder
        {
            // The base class returns false, and nothing in this class reads the flag.
            get {  return false; }
        }

        /// <summary>
        /// In the base class this writes nothing, so an IArrayType value produces no output unless
        /// a subclass overrides it.
        /// </summary>
        public virtual void WriteGenericArray(string name, IList value, StreamingFormat format) {

        }

        public virtual IList ReadGenericArray(string name, Type type, StreamingFormat format) {
            // In the base class this returns null without reading, so Read yields null for
            // IArrayType types unless a subclass overrides it.
            return null;
        }

        /// <summary>
        /// Setting this to null makes CreateComplexTypeInstance fall back to TypeManager.
        /// </summary>
        public ITypeFactory TypeFactory {
            get { return fTypeFactory; }
            set { fTypeFactory = value; }
        }
    }
}
