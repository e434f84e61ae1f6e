/*
 * Encodes values into the tagged binary layout that BinStreamReader decodes: a one-byte
 * BinValueType tag followed by a payload whose size the tag implies. Each scalar writer emits its
 * own tag, and WriteVariant picks a writer from the field's Schema.DataType. The skipType flag and
 * the Blob and Decimal variant paths write no tag, so reading them back needs the same DataType.
 */
namespace BranoMex.DataAbstract;

using System;
using System.IO;
using System.Text;
using Properties;
using BranoMex.SDK;

internal class BinStreamWriter : DataStream
{
    /// <summary>
    /// The ASCII encoding only affects WriteChars, since WriteMinStr encodes strings to UTF-8 bytes
    /// itself.
    /// </summary>
    public BinStreamWriter(Stream stream) : base(stream) => this.Writer = new BinaryWriter(stream, Encoding.ASCII);
    
    public void WriteTypeId(BinValueType typeId) => this.Writer.Write((byte)typeId);
    
    public void WriteInt8(byte value, bool skipType)
    {
        if (!skipType)
            this.WriteTypeId(BinValueType.Int8);
        this.Writer.Write(value);
    }
    public void WriteInt16(short value, bool skipType)
    {
        if (!skipType)
            this.WriteTypeId(BinValueType.Int16);
        this.Writer.Write(value);
    }
    
    
    public void WriteInt32(int value, bool skipType)
    {
        if (!skipType)
            this.WriteTypeId(BinValueType.Int32);
        this.Writer.Write(value);
    }
    
    public void WriteInt64(long value, bool skipType)
    {
        if (!skipType)
            this.WriteTypeId(BinValueType.Int64);
        this.Writer.Write(value);
    }
    
    /// <summary>
    /// Picks the shortest form the reader can decode. Text of at most 255 UTF-8 bytes with one byte
    /// per char goes out as String with a one-byte length. Longer text, or text containing
    /// non-ASCII chars, goes out as UTF8String with an Int32 byte count. Example: "abc" writes
    /// String, 3 and three bytes, while "é" is one char but two bytes, so it writes UTF8String, 2
    /// and two bytes.
    /// </summary>
    private void WriteMinStr(string value)
    {
        var lBytes = Encoding.UTF8.GetBytes(value);
        var lLength = lBytes.Length;
        if ((lLength > 255) || (lLength != (value?.Length ?? 0)))
        {
            this.WriteTypeId(BinValueType.UTF8String);
            this.Writer.Write(lLength);
            this.Writer.Write(lBytes);
        }
        else
        {
            if (lLength <= 255)
            {
                this.WriteTypeId(BinValueType.String);
                this.Writer.Write((byte)lLength);
            }
            else
            {
                this.WriteTypeId(BinValueType.LongString);
                this.Writer.Write(lLength);
            }
            this.Writer.Write(lBytes);
        }
    }
    
    public void WriteString(string value)
    {
            this.WriteMinStr(value);
    }
    
    /// <summary>
    /// Writes a String tag with a one-byte length for up to 255 bytes, otherwise a LongString tag
    /// with an Int32 length; BinStreamReader.ReadBlob accepts both forms.
    /// </summary>
    public void WriteBlob(byte[] value)
    {
        var lLength = value.Length;
        if (lLength <= 255)
        {
            this.WriteTypeId(BinValueType.String);
            this.Writer.Write((byte)lLength);
        }
        else
        {
            this.WriteTypeId(BinValueType.LongString);
            this.Writer.Write(lLength);
        }
        this.Writer.Write(value);
    }
    
    /// <summary>
    /// Always emits the 10-byte Extended form, which BinStreamReader.ReadDouble turns back into a
    /// double.
    /// </summary>
    public void WriteDouble(double value)
    {
        var lBytes = Delphi.DelphiStreamBase.DoubleToBytesInExtendedFormat(value);
        this.WriteTypeId(BinValueType.Extended);
        this.Writer.Write(lBytes);
    }
    
    public void WriteSingle(double value)
    {
        this.WriteTypeId(BinValueType.Single);
        this.Writer.Write(Convert.ToSingle(value));
    }
    
    public void WriteBoolean(bool value)
    {
        if (value)
            this.WriteTypeId(BinValueType.True);
        else
            this.WriteTypeId(BinValueType.False);
    }
    
    /// <summary>
    /// ToOACurrency scales the value by 10,000 into a 64-bit integer, so 1.2345 is stored as 12345.
    /// </summary>
    public void WriteCurrency(decimal value)
    {
        this.WriteTypeId(BinValueType.Currency);
        this.Writer.Write(decimal.ToOACurrency(value));
    }
    
    /// <summary>
    /// Uses the writer's ASCII encoding, so chars outside ASCII become '?'. No tag or length is
    /// written, so the caller must record the count.
    /// </summary>
    public void WriteChars(char[] value) => this.Writer.Write(value);
    
    public void WriteBytes(byte[] value) => this.Writer.Write(value);
    
    public void WriteDateTime(DateTime value)
    {
        this.WriteTypeId(BinValueType.Date);
        this.Writer.Write(value.ToOADate());
    }
    
    public BinaryWriter Writer { get; }
    
    public void WriteValue(byte value) => this.Writer.Write(value);
    
    /// <summary>
    /// Writes the four decimal.GetBits words untagged, so the reader must know from the schema that
    /// a decimal follows.
    /// </summary>
    public void WriteDecimal(decimal value)
    {
        var lValues = decimal.GetBits(value);
        this.WriteInt32(lValues[0], true);
        this.WriteInt32(lValues[1], true);
        this.WriteInt32(lValues[2], true);
        this.WriteInt32(lValues[3], true);
    }
    
    public void WriteVariant(object value, Schema.DataType dataType)
    {
        // Null and DBNull become a Null tag, except for Blob fields. The Blob layout has no tag
        // slot, so a zero length marks null there.
        if ((value is null) || (value is DBNull))
        {
            if (dataType == Schema.DataType.Blob)
                this.WriteInt32(0, true);
            else
                this.WriteTypeId(BinValueType.Null);
        }
        else
        {
            switch (dataType)
            {
                case Schema.DataType.Unknown:
                    throw new DAException("Invalid field type");
                
                case Schema.DataType.String:
                case Schema.DataType.WideString:
                case Schema.DataType.FixedChar:
                case Schema.DataType.FixedWideChar:
                    // Direct casts like this one need the value to already be that CLR type, or
                    // InvalidCastException is thrown. The Convert-based cases below accept other
                    // numeric types.
                    this.WriteString((string)value);
                    break;
                
                case Schema.DataType.DateTime:
                    this.WriteDateTime((DateTime)value);
                    break;
                
                case Schema.DataType.Float:
                    this.WriteDouble((double)value);
                    break;
                
                case Schema.DataType.Currency:
                    this.WriteCurrency((decimal)value);
                    break;
                
                case Schema.DataType.Decimal:
                    this.WriteDecimal((decimal)value);
                    break;
                
                case Schema.DataType.AutoInc:
                case Schema.DataType.Integer:
                case Schema.DataType.Byte:
                case Schema.DataType.ShortInt:
                case Schema.DataType.Word:
                case Schema.DataType.SmallInt:
                    // All these integer types are widened to a tagged Int32, so the reader returns
                    // an int whatever the declared width.
                    this.WriteInt32(Convert.ToInt32(value), false);
                    break;
                
                case Schema.DataType.Cardinal:
                    // Going through Int64 lets values above int.MaxValue convert, and the
                    // unchecked cast keeps only the low 32 bits: 4294967295 is written as -1.
                    this.WriteInt32(unchecked((int)Convert.ToInt64(value)), false);
                    break;
                
                case Schema.DataType.LargeInt:
                case Schema.DataType.LargeAutoInc:
                case Schema.DataType.LargeUInt:
                    this.WriteInt64(Convert.ToInt64(value), false);
                    break;
                
                case Schema.DataType.Boolean:
                    this.WriteBoolean((bool)value);
                    break;
                
                case Schema.DataType.Memo:
                case Schema.DataType.WideMemo:
                    this.WriteString(Convert.ToString(value));
                    break;
                
                case Schema.DataType.Blob:
                {
                    var lBytes = (byte[])value;
                    // Blob payloads get a raw length and the bytes with no tag, which is the
                    // layout ReadVariant's Blob branch expects.
                    this.WriteInt32(lBytes.Length, true);
                    this.WriteBytes(lBytes);
                    break;
                }
                
                case Schema.DataType.SingleFloat:
                    // The value is narrowed to a four-byte float, so precision beyond float's is
                    // lost.
                    this.WriteSingle(Convert.ToDouble(value));
                    break;
                
                // Any other type, such as Guid or Xml, is written as its string form.
                default:
                    this.WriteString(Convert.ToString(value));
                    break;
            }
        }
    }
}
