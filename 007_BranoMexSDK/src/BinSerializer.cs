namespace BranoMex.SDK
{
    using System;
    using System.IO;
    using System.IO.Compression;
    using System.Text;
    using System.Xml;
    using BranoMex.SDK.Exceptions;
    using BranoMex.SDK.Helpers;
    using BranoMex.SDK.Types;

    /// <summary>
    /// Header of a binary message: "RO", version, compression flag, message type and client id.
    /// </summary>
    public class BinHeader
    {
        /// <summary>
        /// Layout: bytes 0-1 hold "RO", byte 2 the version, byte 3 the compressed flag, byte 4 the
        /// message type, bytes 5-7 stay zero, and bytes 8-23 hold the client id.
        /// </summary>
        public const int HEADER_SIZE = 24;
        private const int CURRENT_VERSION = 1;

        public BinHeader()
            : this(MessageType.Message)
        {
        }

        public BinHeader(MessageType messageType)
        {
            MessageType = messageType;
            MessageVersion = CURRENT_VERSION;
        }

        public MessageType MessageType { get; set; }
        public Guid ClientID { get; set; }
        public bool Compressed { get; set; }
        public int MessageVersion { get; private set; }

        public void WriteToStream(Stream stream)
        {
            var header = new byte[HEADER_SIZE];
            header[0] = (byte)'R';
            header[1] = (byte)'O';
            header[2] = (byte)MessageVersion;
            header[3] = (byte)(Compressed ? 1 : 0);
            header[4] = (byte)MessageType;
            // The Guid's ToByteArray order is written; ReadFromStream rebuilds it with new
            // Guid(byte[]).
            Array.Copy(ClientID.ToByteArray(), 0, header, 8, 16);
            stream.Write(header, 0, HEADER_SIZE);
        }

        public void ReadFromStream(Stream stream)
        {
            var header = new byte[HEADER_SIZE];
            // Only the length and the "RO" signature are checked; the version and type bytes are
            // taken as they are.
            if (BinSerializer.ReadFully(stream, header, HEADER_SIZE) != HEADER_SIZE || header[0] != 'R' || header[1] != 'O')
                throw new InvalidMessageTypeException("Invalid binary message header");
            MessageVersion = header[2];
            Compressed = header[3] != 0;
            // Any byte is cast, including values MessageType does not define.
            MessageType = (MessageType)header[4];
            var guid = new byte[16];
            Array.Copy(header, 8, guid, 0, 16);
            ClientID = new Guid(guid);
        }
    }

    /// <summary>
    /// The serializer of BinMessage: values in a fixed little-endian layout, in call order; the
    /// names are not streamed.
    /// </summary>
    public class BinSerializer : Serializer
    {
        private enum VariantCode : byte
        {
            Null = 0, Int32 = 1, Int64 = 2, Double = 3, Decimal = 4, Currency = 5, Boolean = 6,
            String = 7, DateTime = 8, Guid = 9, Binary = 10, Byte = 11, Int16 = 12, Single = 13, Array = 14
        }

        private Stream fStream;
        private readonly Encoding fEncoding;
        private readonly int fMaxMessageSize;
        private readonly bool fEnforceMaxMessageSize;
        private readonly int fMaxStringSize;

        /// <summary>
        /// Writes into its own memory stream; the size limits apply when a message is read.
        /// </summary>
        public BinSerializer(Encoding encoding, int maxMessageSize, bool enforceMaxMessageSize, int maxStringSize)
        {
            fStream = new MemoryStream();
            fEncoding = encoding ?? BinHelpers.DefaultStringEncoding;
            fMaxMessageSize = maxMessageSize;
            fEnforceMaxMessageSize = enforceMaxMessageSize;
            fMaxStringSize = maxStringSize;
        }

        /// <summary>
        /// Wraps an existing stream with no message size limit, and -1 turns the string limit off.
        /// </summary>
        public BinSerializer(Stream stream, Encoding encoding)
        {
            fStream = stream;
            fEncoding = encoding ?? BinHelpers.DefaultStringEncoding;
            fMaxStringSize = -1;
        }

        public Stream Stream
        {
            get { return fStream; }
        }

        /// <summary>
        /// Stream.Read may return fewer bytes than asked, so this loops. At the end of the stream
        /// it returns the short count instead of throwing.
        /// </summary>
        internal static int ReadFully(Stream stream, byte[] buffer, int count)
        {
            int total = 0, read;
            while (total < count && (read = stream.Read(buffer, total, count - total)) > 0)
                total += read;
            return total;
        }

        #region stream level
        public override void WriteToStream(Stream stream)
        {
            // Rewound so the whole message is copied, wherever the last write left the position.
            fStream.Position = 0;
            StreamHelpers.CopyStreamToStream(fStream, stream);
        }

        public override void ReadFromStream(Stream stream)
        {
            var data = new MemoryStream();
            StreamHelpers.CopyStreamToStream(stream, data);
            CheckSize(data.Length);
            data.Position = 0;
            fStream = data;
        }

        private void CheckSize(long size)
        {
            // The limit applies only when enforced and positive; zero means no limit.
            if (fEnforceMaxMessageSize && fMaxMessageSize > 0 && size > fMaxMessageSize)
                throw new SerializerException(String.Format("Message size {0} exceeds the maximum of {1} bytes", size, fMaxMessageSize));
        }

        /// <summary>Writes the uncompressed size, then the content deflated.</summary>
        public void WriteToCompressedStream(Stream stream)
        {
            // The uncompressed length goes first as 4 bytes, ahead of the deflated data.
            stream.Write(BinHelpers.Int32ToBuffer((int)fStream.Length), 0, 4);
            var compressed = new MemoryStream();
            // leaveOpen keeps the target open when the deflater is disposed. The dispose flushes
            // the last deflate block, so it must come before compressed is copied.
            using (var deflate = new DeflateStream(compressed, CompressionMode.Compress, true))
            {
                fStream.Position = 0;
                StreamHelpers.CopyStreamToStream(fStream, deflate);
            }
            compressed.Position = 0;
            StreamHelpers.CopyStreamToStream(compressed, stream);
        }

        public void ReadFromCompressedStream(Stream stream, int maxSize, bool enforceMaxSize)
        {
            var sizeBuffer = new byte[4];
            if (BinSerializer.ReadFully(stream, sizeBuffer, 4) != 4)
                throw new SerializerException("Compressed message is truncated");
            int size = BinHelpers.Int32FromBuffer(sizeBuffer);
            // Checked before the buffer is allocated; a negative size is always rejected.
            if (size < 0 || (enforceMaxSize && maxSize > 0 && size > maxSize))
                throw new SerializerException(String.Format("Decompressed message size {0} exceeds the maximum of {1} bytes", size, maxSize));
            var data = new MemoryStream(size);
            // leaveOpen keeps the caller's stream open after decompressing.
            using (var deflate = new DeflateStream(stream, CompressionMode.Decompress, true))
                StreamHelpers.CopyStreamToStream(deflate, data, size);
            data.Position = 0;
            fStream = data;
        }
        #endregion

        #region raw values
        private byte[] ReadBytes(int count)
        {
            // The count is checked against the bytes left, so a corrupt length fails before a
            // buffer is allocated.
            if (count < 0 || fStream.Length - fStream.Position < count)
                throw new SerializerException("Unexpected end of binary message");
            var buffer = new byte[count];
            BinSerializer.ReadFully(fStream, buffer, count);
            return buffer;
        }

        private void WriteBytes(byte[] buffer)
        {
            fStream.Write(buffer, 0, buffer.Length);
        }

        public void WriteByte(byte value)
        {
            fStream.WriteByte(value);
        }

        public byte ReadByte()
        {
            return ReadBytes(1)[0];
        }

        public void WriteInt32(int value)
        {
            WriteBytes(BinHelpers.Int32ToBuffer(value));
        }

        public int ReadInt32()
        {
            return BinHelpers.Int32FromBuffer(ReadBytes(4));
        }

        private bool ReadAssigned()
        {
            return ReadByte() != BinHelpers.FLAG_OBJECT_UNASSIGNED;
        }

        private void WriteAssigned(bool assigned)
        {
            WriteByte(assigned ? BinHelpers.FLAG_OBJECT_ASSIGNED : BinHelpers.FLAG_OBJECT_UNASSIGNED);
        }

        private void WriteString(string value, Encoding encoding)
        {
            if (value == null)
            {
                // -1 marks null and 0 marks an empty string, so null and "" survive the round trip
                // as different values.
                WriteInt32(-1);
                return;
            }
            var buffer = encoding.GetBytes(value);
            WriteInt32(buffer.Length);
            WriteBytes(buffer);
        }

        private string ReadString(Encoding encoding)
        {
            int length = ReadInt32();
            if (length < 0)
                return null;
            // The limit counts bytes, not characters; zero or less turns it off. Example: with a
            // limit of 100, a 60-character wide string (120 bytes) is rejected.
            if (fMaxStringSize > 0 && length > fMaxStringSize)
                throw new SerializerException(String.Format("String size {0} exceeds the maximum of {1} bytes", length, fMaxStringSize));
            return encoding.GetString(ReadBytes(length));
        }

        /// <summary>Reads a UTF-8 string if one follows; else null, leaving the position as it was.</summary>
        public string TryReadUtf8String()
        {
            long position = fStream.Position;
            if (fStream.Length - position < 4)
                return null;
            int length = ReadInt32();
            // Too short a remainder or a negative length rewinds to where the length began.
            if (length < 0 || length > fStream.Length - fStream.Position)
            {
                fStream.Position = position;
                return null;
            }
            // The string size limit is not applied here.
            return Encoding.UTF8.GetString(ReadBytes(length));
        }
        #endregion

        #region Serializer
        public override void WriteAnsiString(string name, string value) { WriteString(value, fEncoding); }
        public override string ReadAnsiString(string name) { return ReadString(fEncoding); }
        /// <summary>
        /// Encoding.Unicode is UTF-16 little-endian, two bytes per code unit.
        /// </summary>
        public override void WriteWideString(string name, string value) { WriteString(value, Encoding.Unicode); }
        public override string ReadWideString(string name) { return ReadString(Encoding.Unicode); }
        public override void WriteUtf8String(string name, string value) { WriteString(value, Encoding.UTF8); }
        public override string ReadUtf8String(string name) { return ReadString(Encoding.UTF8); }

        public override void WriteInt32(string name, int value) { WriteInt32(value); }
        public override int ReadInt32(string name) { return ReadInt32(); }
        public override void WriteInt64(string name, long value) { WriteBytes(BinHelpers.Int64ToBuffer(value)); }
        public override long ReadInt64(string name) { return BinHelpers.Int64FromBuffer(ReadBytes(8)); }
        public override void WriteDouble(string name, double value) { WriteBytes(BitConverter.GetBytes(value)); }
        public override double ReadDouble(string name) { return BitConverter.ToDouble(ReadBytes(8), 0); }
        public override void WriteBoolean(string name, bool value) { WriteByte((byte)(value ? 1 : 0)); }
        public override bool ReadBoolean(string name) { return ReadByte() != 0; }
        public override void WriteCurrency(string name, decimal value) { WriteBytes(BinHelpers.CurrencyToBuffer(value)); }
        public override decimal ReadCurrency(string name) { return BinHelpers.CurrencyFromBuffer(ReadBytes(8)); }
        public override void WriteGuid(string name, Guid value) { WriteBytes(value.ToByteArray()); }
        public override Guid ReadGuid(string name) { return new Guid(ReadBytes(16)); }

        public override void WriteDateTime(string name, DateTime value)
        {
            WriteDouble(name, BinHelpers.DateTimeToDelphiDate(value));
        }

        public override DateTime ReadDateTime(string name)
        {
            return BinHelpers.DelphiDateToDateTime(ReadDouble(name));
        }

        public override void WriteDecimal(string name, decimal value)
        {
            // Four Int32 values from Decimal.GetBits: low, mid, high, then scale and sign.
            // Example: 1.5m is 15, 0, 0, 0x00010000, 16 bytes in all.
            foreach (int part in Decimal.GetBits(value))
                WriteInt32(part);
        }

        public override decimal ReadDecimal(string name)
        {
            // C# evaluates the arguments left to right, so they are read in the order they were
            // written.
            return new decimal(new int[] { ReadInt32(), ReadInt32(), ReadInt32(), ReadInt32() });
        }

        public override void WriteXml(string name, XmlNode value)
        {
            WriteUtf8String(name, value == null ? null : value.OuterXml);
        }

        public override XmlNode ReadXml(string name)
        {
            string xml = ReadUtf8String(name);
            if (xml == null)
                return null;
            var document = new XmlDocument();
            document.LoadXml(xml);
            return document.DocumentElement;
        }

        public override void WriteEnum(string name, Enum value)
        {
            // Only values 0 to 255 fit; Convert.ToByte throws for a negative or larger value.
            WriteByte(Convert.ToByte(value));
        }

        public override Enum ReadEnum(string name, Type type)
        {
            return (Enum)Enum.ToObject(type, ReadByte());
        }

        public override void WriteNullableEnum(string name, Enum value)
        {
            WriteAssigned(value != null);
            if (value != null)
                WriteEnum(name, value);
        }

        public override Enum ReadNullableEnum(string name, Type type)
        {
            // The declared type may be Nullable<T>; the underlying enum type is used.
            return ReadAssigned() ? ReadEnum(name, Nullable.GetUnderlyingType(type) ?? type) : null;
        }

        public override void WriteNullableGuid(string name, Guid? value) { WriteAssigned(value.HasValue); if (value.HasValue) WriteGuid(name, value.Value); }
        public override Guid? ReadNullableGuid(string name) { return ReadAssigned() ? ReadGuid(name) : (Guid?)null; }
        public override void WriteNullableInt32(string name, int? value) { WriteAssigned(value.HasValue); if (value.HasValue) WriteInt32(value.Value); }
        public override int? ReadNullableInt32(string name) { return ReadAssigned() ? ReadInt32() : (int?)null; }
        public override void WriteNullableInt64(string name, long? value) { WriteAssigned(value.HasValue); if (value.HasValue) WriteInt64(name, value.Value); }
        public override long? ReadNullableInt64(string name) { return ReadAssigned() ? ReadInt64(name) : (long?)null; }
        public override void WriteNullableDateTime(string name, DateTime? value) { WriteAssigned(value.HasValue); if (value.HasValue) WriteDateTime(name, value.Value); }
        public override DateTime? ReadNullableDateTime(string name) { return ReadAssigned() ? ReadDateTime(name) : (DateTime?)null; }
        public override void WriteNullableDouble(string name, double? value) { WriteAssigned(value.HasValue); if (value.HasValue) WriteDouble(name, value.Value); }
        public override double? ReadNullableDouble(string name) { return ReadAssigned() ? ReadDouble(name) : (double?)null; }
        public override void WriteNullableBoolean(string name, bool? value) { WriteAssigned(value.HasValue); if (value.HasValue) WriteBoolean(name, value.Value); }
        public override bool? ReadNullableBoolean(string name) { return ReadAssigned() ? ReadBoolean(name) : (bool?)null; }
        public override void WriteNullableCurrency(string name, decimal? value) { WriteAssigned(value.HasValue); if (value.HasValue) WriteCurrency(name, value.Value); }
        public override decimal? ReadNullableCurrency(string name) { return ReadAssigned() ? ReadCurrency(name) : (decimal?)null; }
        public override void WriteNullableDecimal(string name, decimal? value) { WriteAssigned(value.HasValue); if (value.HasValue) WriteDecimal(name, value.Value); }
        public override decimal? ReadNullableDecimal(string name) { return ReadAssigned() ? ReadDecimal(name) : (decimal?)null; }

        public override void WriteBinary(string name, Stream value)
        {
            WriteAssigned(value != null);
            if (value == null)
                return;
            var buffer = StreamHelpers.StreamToBuffer(value, true);
            WriteInt32(buffer.Length);
            WriteBytes(buffer);
        }

        public override Binary ReadBinary(string name)
        {
            if (!ReadAssigned())
                return null;
            var result = new Binary();
            var buffer = ReadBytes(ReadInt32());
            result.Write(buffer, 0, buffer.Length);
            result.Position = 0;
            return result;
        }

        public override void WriteArray(string name, Array value, StreamingFormat format)
        {
            if (value == null)
            {
                // -1 marks a null array and 0 an empty one.
                WriteInt32(-1);
                return;
            }
            WriteInt32(value.Length);
            var elementType = value.GetType().GetElementType();
            // Elements go without a type tag, so the reader must pass the same element type and
            // format.
            for (int i = 0; i < value.Length; i++)
                Write(null, value.GetValue(i), elementType, format);
        }

        public override Array ReadArray(string name, Type type, StreamingFormat format)
        {
            int count = ReadInt32();
            if (count < 0)
                return null;
            var elementType = type.GetElementType();
            var result = Array.CreateInstance(elementType, count);
            for (int i = 0; i < count; i++)
                result.SetValue(Read(null, elementType, format), i);
            return result;
        }

        public override void WriteVariant(string name, object value)
        {
            // DBNull is written as Null and comes back as null, not DBNull.
            if (value == null || value is DBNull)
                WriteByte((byte)VariantCode.Null);
            else if (value is int) { WriteByte((byte)VariantCode.Int32); WriteInt32((int)value); }
            else if (value is long) { WriteByte((byte)VariantCode.Int64); WriteInt64(name, (long)value); }
            else if (value is double) { WriteByte((byte)VariantCode.Double); WriteDouble(name, (double)value); }
            else if (value is float) { WriteByte((byte)VariantCode.Single); WriteDouble(name, (float)value); }
            else if (value is decimal) { WriteByte((byte)VariantCode.Decimal); WriteDecimal(name, (decimal)value); }
            else if (value is bool) { WriteByte((byte)VariantCode.Boolean); WriteBoolean(name, (bool)value); }
            else if (value is string) { WriteByte((byte)VariantCode.String); WriteUtf8String(name, (string)value); }
            else if (value is DateTime) { WriteByte((byte)VariantCode.DateTime); WriteDateTime(name, (DateTime)value); }
            else if (value is Guid) { WriteByte((byte)VariantCode.Guid); WriteGuid(name, (Guid)value); }
            else if (value is byte) { WriteByte((byte)VariantCode.Byte); WriteByte((byte)value); }
            else if (value is short) { WriteByte((byte)VariantCode.Int16); WriteInt32((short)value); }
            else if (value is byte[]) { WriteByte((byte)VariantCode.Binary); WriteBinary(name, new MemoryStream((byte[])value)); }
            else if (value is Stream) { WriteByte((byte)VariantCode.Binary); WriteBinary(name, (Stream)value); }
            else if (value is Array)
            {
                var array = (Array)value;
                WriteByte((byte)VariantCode.Array);
                WriteInt32(array.Length);
                foreach (var item in array)
                    WriteVariant(name, item);
            }
            else
                throw new SerializerException(String.Format("Type '{0}' is not supported in a Variant", value.GetType().FullName));
        }

        public override object ReadVariant(string name)
        {
            switch ((VariantCode)ReadByte())
            {
                case VariantCode.Null: return null;
                case VariantCode.Int32: return ReadInt32();
                case VariantCode.Int64: return ReadInt64(name);
                case VariantCode.Double: return ReadDouble(name);
                case VariantCode.Single: return (float)ReadDouble(name);
                case VariantCode.Decimal: return ReadDecimal(name);
                // Read only: WriteVariant sends decimals with the Decimal code and never writes
                // Currency.
                case VariantCode.Currency: return ReadCurrency(name);
                case VariantCode.Boolean: return ReadBoolean(name);
                case VariantCode.String: return ReadUtf8String(name);
                case VariantCode.DateTime: return ReadDateTime(name);
                case VariantCode.Guid: return ReadGuid(name);
                case VariantCode.Byte: return ReadByte();
                case VariantCode.Int16: return (short)ReadInt32();
                case VariantCode.Binary: return ReadBinary(name);
                case VariantCode.Array:
                    // Arrays come back as object[] whatever their element type was.
                    var result = new object[ReadInt32()];
                    for (int i = 0; i < result.Length; i++)
                        result[i] = ReadVariant(name);
                    return result;
                default: throw new SerializerException("Unknown Variant type code in binary message");
            }
        }

        public override void WriteCustomEnum(string name, ICustomEnum value)
        {
            WriteAssigned(value != null);
            if (value == null)
                return;
            // The type name lets the reader create the enum through TypeManager before it sets the
            // integer.
            WriteAnsiString(name, value.TypeName);
            WriteInt32(value.IntegerValue);
        }

        public override ICustomEnum ReadCustomEnum(string name)
        {
            if (!ReadAssigned())
                return null;
            var result = (ICustomEnum)TypeManager.CreateInstance(ReadAnsiString(name));
            result.IntegerValue = ReadInt32();
            return result;
        }

        protected override void BeginWriteObject(string name, object value)
        {
            // An object carries only the assigned flag; the reader creates the declared type.
            WriteAssigned(value != null);
        }

        protected override void EndWriteObject()
        {
        }

        protected override object BeginReadObject(string name, Type type)
        {
            // Activator.CreateInstance needs a public parameterless constructor on the type.
            return ReadAssigned() ? Activator.CreateInstance(type) : null;
        }

        protected override void EndReadObject()
        {
        }

        /// <summary>Writes the assigned flag and, for a value, its class name.</summary>
        protected override bool BeginWriteComplex(string name, ComplexType value)
        {
            WriteAssigned(value != null);
            if (value != null)
                WriteAnsiString(name, TypeHelpers.GetTypeName(value.GetType()));
            return true;
        }

        protected override void EndWriteComplex(ComplexType value)
        {
        }

        protected override bool BeginReadComplex(string name, Type type, out ComplexType value)
        {
            value = null;
            if (!ReadAssigned())
                return false;
            string className = ReadAnsiString(name);
            // When the class name equals the expected concrete type, that type is created
            // directly. Otherwise the name is resolved, which covers a subclass being sent.
            if (type != null && !type.IsAbstract && typeof(ComplexType).IsAssignableFrom(type) && TypeHelpers.GetTypeName(type) == className)
                value = (ComplexType)Activator.CreateInstance(type);
            else
                value = CreateComplexTypeInstance(className);
            // False means unassigned; true means a value was created to read into.
            return true;
        }

        protected override void EndReadComplex()
        {
        }
        #endregion
    }
}
