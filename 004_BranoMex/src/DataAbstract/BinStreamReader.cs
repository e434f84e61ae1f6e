/*
 * Decodes values from a stream in which each value is normally preceded by a one-byte BinValueType
 * tag that sets the payload's size and format. The typed readers consume the tag and then the
 * payload. ReadVariant peeks at the tag, steps Position back, and hands off to the matching typed
 * reader, which reads the tag again. Variable-length reads go through CheckedLength before bytes
 * are taken from the BinaryReader. Blob and Decimal variants, and the skipType integer path, carry
 * no tag, so the caller must know the field's DataType to stay aligned with what BinStreamWriter
 * produced.
 */
namespace BranoMex.DataAbstract;

using System;
using System.IO;
using System.Text;
using Properties;
using BranoMex.SDK;

internal class BinStreamReader : DataStream
{
    /// <summary>
    /// BinaryReader built this way decodes chars as UTF-8, which is what the char-counted String
    /// and LongString forms in ReadString rely on.
    /// </summary>
    public BinStreamReader(Stream stream) : base(stream) => this.Reader = new BinaryReader(stream);
    
    public BinValueType ReadTypeId() => (BinValueType)this.Reader.ReadByte();
    
    /// <summary>
    /// With skipType the caller guarantees that no tag precedes the value, so four raw bytes are
    /// read. Otherwise the tag picks the width and the result is sign-extended. An unknown tag
    /// yields 0 and leaves any payload unread.
    /// </summary>
    public int ReadInteger(bool skipType)
    {
        if (skipType)
            return this.Reader.ReadInt32();
        
        switch (this.ReadTypeId())
        {
            case BinValueType.Int8:
                return this.Reader.ReadSByte();
            case BinValueType.Int16:
                return this.Reader.ReadInt16();
            case BinValueType.Int32:
                return this.Reader.ReadInt32();
            default:
                return 0;
        }
    }
    /// <summary>
    /// Widens the same way as ReadInteger but also accepts Int64, and always expects a tag.
    /// </summary>
    public long ReadInt64()
    {
        switch (this.ReadTypeId())
        {
            case BinValueType.Int64:
                return this.Reader.ReadInt64();
            case BinValueType.Int32:
                return this.Reader.ReadInt32();
            case BinValueType.Int16:
                return this.Reader.ReadInt16();
            case BinValueType.Int8:
                return this.Reader.ReadSByte();
            default:
                return 0L;
        }
    }
    
    public string ReadString()
    {
        var lType = this.ReadTypeId();
        switch (lType)
        {
            case BinValueType.String:
            {
                // The short form stores a one-byte char count, so it holds at most 255 chars. The
                // writer only picks it when every char takes one UTF-8 byte, so the char count and
                // the byte count agree.
                var lLen = this.Reader.ReadByte();
                if (lLen == 0)
                    return string.Empty;
                return new string(this.Reader.ReadChars(lLen));
            }
            
            case BinValueType.WideString:
            {
                // The WideString length counts UTF-16 code units, so CheckedLength doubles it: a
                // length of 10 needs 20 bytes.
                var lLen = this.Reader.ReadInt32();
                var lBytes = this.Reader.ReadBytes(this.CheckedLength(lLen, 2));
                return Encoding.Unicode.GetString(lBytes, 0, lBytes.Length);
            }
            
            case BinValueType.UTF8String:
            {
                // The UTF8String length counts bytes, which is how BinStreamWriter.WriteMinStr
                // writes long or non-ASCII text.
                var lLen = this.Reader.ReadInt32();
                var lBytes = this.Reader.ReadBytes(this.CheckedLength(lLen, 1));
                return Encoding.UTF8.GetString(lBytes, 0, lBytes.Length);
            }
            
            case BinValueType.LongString:
            {
                var lLen = this.Reader.ReadInt32();
                if (lLen == 0)
                    return string.Empty;
                return new string(this.Reader.ReadChars(this.CheckedLength(lLen, 1)));
            }
            
            default:
                // Raised for any tag that has no string form, with the tag's number included.
                throw new DAException(Resources.err_UnsupportedStringType, (int)lType);
        }
    }
    
    /// <summary>
    /// Accepts the short and 32-bit length prefixes but returns the payload bytes undecoded; a
    /// WideString tag is rejected here.
    /// </summary>
    public byte[] ReadBlob()
    {
        var lType = this.ReadTypeId();
        switch (lType)
        {
            case BinValueType.String:
            {
                var lLen = this.Reader.ReadByte();
                return this.ReadBytes(lLen);
            }
            case BinValueType.UTF8String:
            case BinValueType.LongString:
            {
                var lLen = this.Reader.ReadInt32();
                return this.ReadBytes(lLen);
            }
            default:
                throw new DAException(Resources.err_UnsupportedStringType, (int)lType);
        }
    }
    
    public double ReadDouble()
    {
        switch (this.ReadTypeId())
        {
            case BinValueType.Extended:
                // Extended is a 10-byte floating-point format, which the shared Delphi helper
                // turns into a double.
                return Delphi.DelphiStreamBase.ExtendedAsBytesToDouble(this.Reader.ReadBytes(10));
            
            case BinValueType.Double:
                return this.Reader.ReadDouble();
            
            case BinValueType.Single:
                return this.Reader.ReadSingle();
            
            default:
                return 0.0;
        }
    }
    
    public float ReadSingle()
    {
        switch (this.ReadTypeId())
        {
            case BinValueType.Extended:
                return (float)Delphi.DelphiStreamBase.ExtendedAsBytesToDouble(this.Reader.ReadBytes(10));
            
            case BinValueType.Double:
                return (float)this.Reader.ReadDouble();
            
            case BinValueType.Single:
                return this.Reader.ReadSingle();
            
            default:
                return 0.0f;
        }
    }
    
    /// <summary>
    /// Any tag other than True, including False, Null or an unknown byte, yields false. The tag is
    /// the whole value, so nothing more is read.
    /// </summary>
    public bool ReadBoolean() => this.ReadTypeId() == BinValueType.True;
    
    public decimal ReadCurrency()
    {
        // The Currency payload is a 64-bit integer scaled by 10,000, so 12345 becomes 1.2345. Any
        // other tag yields 0 and reads no payload.
        if (this.ReadTypeId() == BinValueType.Currency)
            return decimal.FromOACurrency(this.Reader.ReadInt64());
        return 0;
    }
    
    public char[] ReadChars(long count) => this.Reader.ReadChars(this.CheckedLength(count, 1));
    
    public byte[] ReadBytes(long count) => this.Reader.ReadBytes(this.CheckedLength(count, 1));
    
    /// <summary>
    /// Converts an element count to a byte count and throws DAException when the count is negative,
    /// the byte count exceeds int.MaxValue, or, on a seekable stream, the byte count is larger than
    /// the bytes left. Example: count 10 with elementSize 2 needs 20 bytes, so a stream with 15
    /// bytes left throws before any bytes are requested.
    /// </summary>
    private int CheckedLength(long count, int elementSize)
    {
        var lStream = this.Reader.BaseStream;
        var lSize = count * elementSize;
        if ((count < 0) || (lSize > int.MaxValue) || (lStream.CanSeek && (lSize > lStream.Length - lStream.Position)))
            throw new DAException("Invalid data length " + count);
        return (int)lSize;
    }
    
    public DateTime ReadDateTime()
    {
        if (this.ReadTypeId() == BinValueType.Date)
            return DateTime.FromOADate(this.Reader.ReadDouble());
        // Without a Date tag, Position steps back one byte, so the byte just taken as a tag
        // becomes the first of the eight read as a FileTime value.
        this.Position -= 1L;
        return DateTime.FromFileTime(this.Reader.ReadInt64());
    }
    
    public BinaryReader Reader { get; }
    
    public byte ReadValue() => this.Reader.ReadByte();
    
    /// <summary>
    /// Reads four untagged Int32 values in the lo, mid, hi, flags order of decimal.GetBits,
    /// matching BinStreamWriter.WriteDecimal; the flags word carries the sign and scale.
    /// </summary>
    public decimal ReadDecimal()
    {
        var lBits = new int[4]
        {
            this.ReadInteger(true),
            this.ReadInteger(true),
            this.ReadInteger(true),
            this.ReadInteger(true),
        };
        return new decimal(lBits);
    }
    
    public object? ReadVariant(Schema.DataType dataType)
    {
        // Blob variants carry a raw 32-bit length and no tag. A length of 0 means null, so an
        // empty array and a null blob read back the same way.
        if (dataType == Schema.DataType.Blob)
        {
            var lLen = this.Reader.ReadInt32();
            if (lLen == 0)
                return null;
            return this.ReadBytes(lLen);
        }
        if (dataType == Schema.DataType.Decimal)
        {
            // Decimal values are untagged, so the first byte is only peeked. A Null or Nil tag is
            // consumed and yields null; otherwise Position is back at the start of the 16 bytes.
            var lVal = this.ReadValue();
            this.Position -= 1L;
            var lPrefix = (BinValueType)lVal;
            if ((lPrefix == BinValueType.Null) || (lPrefix == BinValueType.Nil))
            {
                this.Position += 1L;
                return null;
            }
            
            return this.ReadDecimal();
        }
        
        // For every other type the tag is peeked and Position restored, because each typed reader
        // below reads the tag itself.
        var lPrefix1 = this.ReadValue();
        this.Position -= 1L;
        switch ((BinValueType)lPrefix1)
        {
            case BinValueType.Int8:
            case BinValueType.Int16:
            case BinValueType.Int32:
                // The writer keeps a Cardinal's 32-bit pattern in an Int32.
                return dataType == Schema.DataType.Cardinal ? (object)unchecked((uint)this.ReadInteger(false)) : this.ReadInteger(false);
            
            case BinValueType.Int64:
                return this.ReadInt64();
            
            case BinValueType.Extended:
            case BinValueType.Double:
                return this.ReadDouble();
            
            case BinValueType.Single:
                return this.ReadSingle();
            
            case BinValueType.Currency:
                return this.ReadCurrency();
            
            case BinValueType.Date:
                return this.ReadDateTime();
            
            case BinValueType.String:
            case BinValueType.WideString:
            case BinValueType.LongString:
            case BinValueType.UTF8String:
                return this.ReadString();
            
            case BinValueType.True:
            case BinValueType.False:
                // The tag byte is the value, so it is consumed here and compared.
                return (BinValueType)this.ReadValue() == BinValueType.True;
            
            case BinValueType.Null:
            case BinValueType.Nil:
                this.Position += 1L;
                return null;
        }
        
        // Reached for any tag not handled by the switch.
        throw new DAException("Invalid variant type " + ((BinValueType)lPrefix1));
    }
}
