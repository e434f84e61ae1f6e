/*
 * Holds one value of a BSON document or array, together with its type tag, name and owning
 * collection. Scalar values are kept in fValue already in the byte layout that BsonUtils writes to
 * the stream, so serialization copies them unchanged. Embedded documents and arrays are kept as a
 * collection in fDocument instead. Each As getter converts from the stored type where a conversion
 * is defined and throws BsonException otherwise. Each setter switches the element to its own type,
 * clearing the old bytes first.
 */
using System;
using System.IO;

namespace BranoMex.SDK
{
    public class BsonElement
    {
        BsonType fType;
        /// <summary>
        /// The collection this element is registered in; an array owner makes Name come from the
        /// element's position.
        /// </summary>
        BsonCollection fOwner;
        string fName;
        /// <summary>
        /// The encoded value in wire layout, e.g. a string is a 4-byte length, the UTF-8 bytes and
        /// a zero. It is empty for Null and for nested collections.
        /// </summary>
        byte[] fValue;
        /// <summary>
        /// The nested document or array; only the three-argument constructor sets it, and Clear
        /// does not reset it.
        /// </summary>
        BsonCollection fDocument;

        public BsonElement(BsonCollection owner)
        {
            // A non-null owner gets this element appended at once; this constructor leaves fType
            // at its default and fValue null until a setter runs.
            SetOwner(owner);
        }

        internal BsonElement(BsonCollection owner, BsonType aType) : this(owner)
        {
            fType = aType;
            fValue = new byte[0];
        }

        internal BsonElement(BsonCollection owner, BsonType aType, BsonCollection document)
            : this(owner, aType)
        {
            fDocument = document;
        }

        internal static BsonElement CreateDocument()
        {
            // Creates an unowned element carrying a fresh empty document; it joins a collection
            // only once SetOwner is called.
            return new BsonElement(null, BsonType.EmbeddedDocument, new BsonDocument());
        }

        internal static BsonElement CreateArray()
        {
            return new BsonElement(null, BsonType.Array, new BsonArray());
        }

        internal void SetOwner(BsonCollection owner)
        {
            if (fOwner != null)
            {
                // Removing first keeps a moved element from being listed in two collections.
                fOwner.Remove(this);
            }
            fOwner = owner;

            if (fOwner != null)
            {
                fOwner.Add(this);
            }
        }

        /// <summary>
        /// Raw bytes with no type check. The stream reader assigns data here directly, so the bytes
        /// must already match the layout for fType.
        /// </summary>
        internal byte[] Value
        {
            get { return fValue; }
            set { fValue = value; }
        }

        public void Clear()
        {
            // fDocument stays in place, but with the type at Null, AsDocument and AsArray return
            // null.
            fValue = new byte[0];
            fType = BsonType.Null;
        }

        public BsonType Type
        {
            get { return fType; }
        }

        public string Name
        {
            get
            {
                if (fOwner is BsonArray)
                {
                    // Array elements have no stored name; the name is their index in the owner,
                    // e.g. the third item reports "2".
                    return fOwner.IndexOf(this).ToString();
                }
                return fName;
            }
            set
            {
                if (fOwner is BsonArray)
                {
                    // For this reason, code that creates array items never assigns Name, as the
                    // stream reader shows.
                    throw new BsonException("Property is read-only");
                }
                fName = value;
            }
        }

        public double AsDouble
        {
            get
            {
                switch (fType)
                {
                    case BsonType.Null:
                        return 0;
                    case BsonType.Double:
                        // Reads 8 bytes in the platform's byte order, matching DoubleToBytes.
                        return BsonUtils.BytesToDouble(fValue);
                    case BsonType.Int32:
                        return AsInt32;
                    case BsonType.Int64:
                        return AsInt64;
                    case BsonType.Boolean:
                        return AsBoolean ? 1 : 0;
                    case BsonType.UTF8String:
                        String s = AsString;
                        try
                        {
                            // Parsing uses the invariant culture, so "1.5" is read the same in any
                            // locale. A failure is rethrown as BsonException carrying the text.
                            return Double.Parse(s, System.Globalization.NumberFormatInfo.InvariantInfo);
                        }
                        catch (Exception)
                        {
                            throw new BsonException("Cannot convert {0} to Double", s);
                        }
                    default:
                        throw new BsonException("Cannot convert {0} type to Double", fType);
                }
            }
            set
            {
                if (fType != BsonType.Double)
                {
                    // Clearing on a type change keeps the stored bytes from belonging to another
                    // type; when the type already matches, only the bytes are replaced.
                    Clear();
                    this.fType = BsonType.Double;
                }
                this.fValue = BsonUtils.DoubleToBytes(value);
            }
        }

        public string AsString
        {
            get
            {
                switch (fType)
                {
                    case BsonType.Null:
                        return "";
                    case BsonType.Double:
                        return AsDouble.ToString();
                    case BsonType.Int32:
                        return AsInt32.ToString();
                    case BsonType.Int64:
                        return AsInt64.ToString();
                    case BsonType.Boolean:
                        // Booleans come out as "True" or "False".
                        return AsBoolean.ToString();
                    case BsonType.UTF8String:
                        return BsonUtils.BytesToString(fValue);
                    case BsonType.UTCDateTime:
                        return DateTimeConverter.ConvertToString(AsDateTime);
                    case BsonType.BinaryData:
                        // Binary data is rendered as Base64, and the AsBinary getter decodes
                        // strings the same way, so the two round-trip.
                        return BsonUtils.EncodeBytesToString(this.AsBinary);
                    default:
                        throw new BsonException("Cannot convert {0} to String", fType);
                }
            }
            set
            {
                if (fType != BsonType.UTF8String)
                {
                    Clear();
                    this.fType = BsonType.UTF8String;
                }
                this.fValue = BsonUtils.StringToBytes(value);
            }
        }

        public int AsInt32
        {
            get
            {
                switch (fType)
                {
                    case BsonType.Null:
                        return 0;
                    case BsonType.Double:
                        // Convert.ToInt32 rounds to nearest with ties to even, e.g. 2.5 gives 2
                        // and 3.5 gives 4. Values outside the Int32 range throw OverflowException.
                        return Convert.ToInt32(AsDouble);
                    case BsonType.Int32:
                        return BsonUtils.BytesToInt32(fValue);
                    case BsonType.Int64:
                        return (int)AsInt64;
                    case BsonType.Boolean:
                        return AsBoolean ? 1 : 0;
                    case BsonType.UTF8String:
                        // Int32.Parse uses the current culture and throws its own FormatException
                        // or OverflowException, not BsonException.
                        return Int32.Parse(AsString);
                    default:
                        throw new BsonException("Cannot convert {0} type to Integer", fType);
                }
            }
            set
            {
                if (fType != BsonType.Int32)
                {
                    Clear();
                    this.fType = BsonType.Int32;
                }
                this.fValue = BsonUtils.Int32ToBytes(value);
            }
        }

        public Int64 AsInt64
        {
            get
            {
                switch (fType)
                {
                    case BsonType.Null:
                        return 0;
                    case BsonType.Double:
                        // Uses the same rounding as AsInt32, with ties going to the even integer.
                        return Convert.ToInt64(AsDouble);
                    case BsonType.Int32:
                        return AsInt32;
                    case BsonType.Int64:
                        return BsonUtils.BytesToInt64(fValue);
                    case BsonType.Boolean:
                        return AsBoolean ? 1 : 0;
                    case BsonType.UTF8String:
                        return Int64.Parse(AsString);
                    default:
                        throw new BsonException("Cannot convert {0} type to Int64", fType);
                }
            }
            set
            {
                if (fType != BsonType.Int64)
                {
                    Clear();
                    this.fType = BsonType.Int64;
                }
                this.fValue = BsonUtils.Int64ToBytes(value);
            }
        }

        public Guid AsGuid
        {
            get
            {
                if (IsGuid())
                {
                    // Only 21-byte binary values with subtype 4 qualify. Arrays stored through
                    // AsBinary carry subtype 0 and throw here.
                    return BsonUtils.BytesToGuid(Value);                
                }
                throw new BsonException("Cannot convert {0} type to Guid", fType);
            }
            set
            {
                // Unlike the other setters, this one clears every time, then stores the length-16,
                // subtype-4 layout built by GuidToBytes.
                Clear();
                this.fType = BsonType.BinaryData;
                this.fValue = BsonUtils.GuidToBytes(value);
            }
        }

        public byte[] AsBinary
        {
            get
            {
                switch (fType)
                {
                    case BsonType.BinaryData:
                        // Strips the 4-byte length and the subtype byte, returning only the
                        // payload.
                        return BsonUtils.BytesToBinary(fValue);
                    case BsonType.Null:
                        return new byte[0];
                    case BsonType.UTF8String:
                        return BsonUtils.DecodeStringToBytes(this.AsString);
                    default:
                        // Numbers, dates and other types yield an empty array instead of throwing.
                        return new byte[0];
                }
            }
            set
            {
                if (fType != BsonType.BinaryData)
                {
                    Clear();
                    this.fType = BsonType.BinaryData;
                }
                this.fValue = BsonUtils.BinaryToBytes(value);
            }
        }

        public DateTime AsDateTime
        {
            get
            {
                switch (fType)
                {
                    case BsonType.UTCDateTime:
                        return BsonUtils.BytesToDateTime(fValue);
                    case BsonType.UTF8String:
                        // Text goes through DateTimeConverter, the same helper AsString uses for
                        // the reverse direction.
                        return DateTimeConverter.ConvertToDateTime(this.AsString);
                    case BsonType.Null:
                        // Null maps to DateTime.MinValue rather than throwing.
                        return DateTime.MinValue;
                    default:
                        throw new BsonException("Cannot convert {0} type to DateTime", fType);
                }
            }
            set
            {
                if (fType != BsonType.UTCDateTime)
                {
                    Clear();
                    this.fType = BsonType.UTCDateTime;
                }
                this.fValue = BsonUtils.DateTimeToBytes(value);
            }
        }

        public bool AsBoolean
        {
            get
            {
                switch (fType)
                {
                    case BsonType.Double:
                        // Any non-zero number is true. Strings and dates have no case here and
                        // throw.
                        return this.AsDouble != 0;
                    case BsonType.Boolean:
                        return BsonUtils.BytesToBoolean(fValue);
                    case BsonType.Int32:
                        return this.AsInt32 != 0;
                    case BsonType.Int64:
                        return this.AsInt64 != 0;
                    case BsonType.Null:
                        return false;
                    default:
                        throw new BsonException("Cannot convert {0} type to Boolean", fType);
                }
            }
            set
            {
                if (fType != BsonType.Boolean)
                {
                    Clear();
                    this.fType = BsonType.Boolean;
                }
                this.fValue = BsonUtils.BooleanToBytes(value);
            }
        }

        public BsonDocument AsDocument
        {
            get
            {
                switch (fType)
                {
                    case BsonType.EmbeddedDocument:
                        // The cast relies on fDocument holding a BsonDocument, which is how
                        // AddDocument and CreateDocument build it.
                        return (BsonDocument)fDocument;
                    case BsonType.Null:
                        return null;
                    default:
                        throw new BsonException("Cannot convert {0} type to Document", fType);
                }
            }
        }

        public BsonArray AsArray
        {
            get
            {
                switch (fType)
                {
                    case BsonType.Array:
                        return (BsonArray)fDocument;
                    case BsonType.Null:
                        return null;
                    default:
                        throw new BsonException("Cannot convert {0} type to Array", fType);
                }
            }
        }

        public object AsVariant
        {
            get
            {
                switch (fType)
                {
                    case BsonType.Boolean:
                        return this.AsBoolean;
                    case BsonType.Int32:
                        return this.AsInt32;
                    case BsonType.Int64:
                        return this.AsInt64;
                    case BsonType.Null:
                        return null;
                    case BsonType.Double:
                        return this.AsDouble;
                    case BsonType.UTF8String:
                        return this.AsString;
                    case BsonType.BinaryData:
                        // Guid-shaped binary comes back as a Guid, so a value stored with AddGuid
                        // round-trips through AsVariant; other binary comes back as byte[].
                        if (IsGuid())
                        {
                            return AsGuid;
                        }
                        return this.AsBinary;
                    case BsonType.UTCDateTime:
                        return this.AsDateTime;
                    default:
                        throw new BsonException("Cannot convert {0} type to Variant", fType);
                }
            }
            set
            {
                // Types are matched exactly on the boxed value, so a short, float or decimal is
                // not widened and falls through to the final exception.
                if (value == null)
                {
                    SetAsNull();
                }
                else if (value is Boolean)
                {
                    AsBoolean = (Boolean) value;
                }
                else if (value is string)
                {
                    AsString = (string)value;
                }
                else if (value is DateTime)
                {
                    AsDateTime = (DateTime)value;
                }
                else if (value is double)
                {
                    AsDouble = (double)value;
                }
                else if (value is int)
                {
                    AsInt32 = (int)value;
                }
                else if (value is long)
                {
                    AsInt64 = (long)value;
                }
                else if (value is byte[])
                {
                    AsBinary = (byte[])value;
                }
                else if (value is Guid)
                {
                    AsGuid = (Guid)value;
                }
                else
                {
                    throw new BsonException("Unsupported type");
                }            
            }
        }

        /// <summary>
        /// Encodes the element to Bson data.
        /// </summary>
        public byte[] AsBson()
        {
            // Produces a single element (type byte, name, value), not a document with a length
            // header and terminator.
            using (MemoryStream MS = new MemoryStream())
            {
                BsonUtils.WriteElementToStream(this, MS);
                return MS.ToArray();
            }
        }

        /// <summary>
        /// Clears the item data and sets the type to NULL.
        /// </summary>
        public void SetAsNull()
        {
            Clear();
        }

        /// <summary>
        /// Checks if the object has String type.
        /// </summary>
        public bool IsString()
        {
            return fType == BsonType.UTF8String;
        }

        /// <summary>
        /// Checks if the item is unassigned or if it was set to NULL.
        /// Use it if you want to check whether the item has value.
        /// </summary>
        public bool IsNull()
        {
            return fType == BsonType.Null;
        }

        /// <summary>
        /// Checks if the object has Boolean type.
        /// </summary>
        public bool IsBoolean()
        {
            return fType == BsonType.Boolean;
        }

        /// <summary>
        /// Checks if the object has Double type.
        /// </summary>
        public bool IsDouble()
        {
            return fType == BsonType.Double;
        }


        /// <summary>
        /// Checks if the object has Array type.
        /// </summary>
        public bool IsArray()
        {
            return fType == BsonType.Array;
        }


        /// <summary>
        /// Checks if the object has Document type.
        /// </summary>
        public bool IsDocument()
        {
            return fType == BsonType.EmbeddedDocument;
        }
        
        /// <summary>
        /// Checks if the binary data has Guid type.
        /// </summary>
        public bool IsGuid()
        {
            // A Guid value is 21 bytes: a 4-byte length, the subtype at index 4, then 16 data
            // bytes. A 16-byte payload with subtype 4 read from a stream matches too.
            return fType == BsonType.BinaryData && (fValue != null && fValue.Length == BsonUtils.Guid_Size)
                && fValue[4] == 4;
        }
    }
}
