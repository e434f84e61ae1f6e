/*
 * Writes values in the tagged binary layout that DelphiStreamReader reads, where a DelphiValueType
 * byte comes first and fixes the width of the payload after it. The typed writers emit the tag and
 * then the payload, while SkipType and the raw WriteBytes, WriteValue and WriteChars leave the tag
 * out for untagged layouts. WriteVariant maps a schema DataType to one of these writers, so the
 * tag comes from the column type, not from the runtime value. Strings are turned into UTF-8 bytes
 * before writing, so the writer's ASCII encoding only affects WriteChars.
 */
using System;
using System.IO;
using System.Text;
using BranoMex.DataAbstract.Schema;

namespace BranoMex.DataAbstract.Delphi
{
  public class DelphiStreamWriter : DelphiStreamBase
  {
    private readonly BinaryWriter fWriter;

    public DelphiStreamWriter(Stream aStream)
      : base(aStream)
    {
      fWriter = new BinaryWriter(aStream, Encoding.ASCII);
    }

    public void WriteTypeId(DelphiValueType aTypeId)
    {
      fWriter.Write((byte)aTypeId);
    }

    public void WriteInt8(byte aValue, bool SkipType = false)
    {
      if (!SkipType)
        WriteTypeId(DelphiValueType.vaInt8);
      fWriter.Write(aValue);
    }

    public void WriteInt16(short aValue, bool SkipType = false)
    {
      if (!SkipType)
        WriteTypeId(DelphiValueType.vaInt16);
      fWriter.Write(aValue);
    }

    public void WriteInt32(int aValue, bool SkipType = false)
    {
      if (!SkipType)
        WriteTypeId(DelphiValueType.vaInt32);
      fWriter.Write(aValue);
    }
    public void WriteInt64(Int64 aValue, bool SkipType = false)
    {
      if (!SkipType)
        WriteTypeId(DelphiValueType.vaInt64);
      fWriter.Write(aValue);
    }

    /// <summary>
    /// Uses the byte count from UTF-8 encoding to choose the shortest form the reader accepts.
    /// </summary>
    private void WriteMinStr(string aValue)
    {
      bool isUni = false;
      int aSize = 0;
      byte[] Buffer = null;
      Buffer = Encoding.UTF8.GetBytes(aValue);
      aSize = Buffer.Length;
      // The byte count differs from the character count only when a non-ASCII character is
      // present. For example, "abc" is 3 bytes and becomes vaString with length byte 3, while "é"
      // is 2 bytes for 1 character and becomes vaUTF8String with an Int32 length of 2. A
      // 300-character ASCII string also goes to vaUTF8String because 300 is above 255.
      if ((aSize > 255) || (aSize != aValue.Length))
        isUni = true;
      if (isUni)
      {
        WriteTypeId(DelphiValueType.vaUTF8String);
        fWriter.Write(aSize);
        fWriter.Write(Buffer);
      }
      else
      {
        if (aSize <= 255)
        {
          WriteTypeId(DelphiValueType.vaString);
          fWriter.Write((byte)aSize);
        }
        else
        {
          WriteTypeId(DelphiValueType.vaLString);
          fWriter.Write(aSize);
        }
        fWriter.Write(Buffer);
      }
    }

    public void WriteString(string aValue)
    {
      WriteMinStr(aValue);
    }

    /// <summary>
    /// A blob of 255 bytes or fewer gets a one-byte length under vaString; a 256-byte blob gets
    /// vaLString and a four-byte length. A null array throws on Length.
    /// </summary>
    public void WriteBlob(byte[] aValue)
    {
      int aSize = aValue.Length;
      if (aSize <= 255)
      {
        WriteTypeId(DelphiValueType.vaString);
        fWriter.Write((byte)aSize);
      }
      else
      {
        WriteTypeId(DelphiValueType.vaLString);
        fWriter.Write(aSize);
      }
      fWriter.Write(aValue);
    }

    /// <summary>
    /// Doubles are always stored as the 10-byte extended form, which ReadDouble converts back.
    /// </summary>
    public void WriteDouble(double aValue)
    {
      byte[] buf = null;
      WriteTypeId(DelphiValueType.vaExtended);
      buf = DelphiStreamBase.DoubleToBytesInExtendedFormat(aValue);
      fWriter.Write(buf);
    }
    /// <summary>
    /// Convert.ToSingle narrows the value to 32-bit precision before writing.
    /// </summary>
    public void WriteSingle(double aValue)
    {
      WriteTypeId(DelphiValueType.vaSingle);
      fWriter.Write(Convert.ToSingle(aValue));
    }

    /// <summary>
    /// A boolean has no payload; the tag alone carries the value.
    /// </summary>
    public void WriteBoolean(bool aValue)
    {
      if (aValue)
        WriteTypeId(DelphiValueType.vaTrue);
      else
        WriteTypeId(DelphiValueType.vaFalse);
    }

    /// <summary>
    /// ToOACurrency scales by 10,000 into an Int64, so 1.2345m is stored as 12345; values outside
    /// the Currency range throw OverflowException.
    /// </summary>
    public void WriteCurrency(decimal aValue)
    {
      WriteTypeId(DelphiValueType.vaCurrency);
      fWriter.Write(decimal.ToOACurrency(aValue));
    }

    public void WriteChars(char[] aValue)
    {
      fWriter.Write(aValue);
    }
    public void WriteBytes(byte[] aValue)
    {
      fWriter.Write(aValue);
    }

    /// <summary>
    /// Stored as an OLE Automation date double after vaDate, the form ReadDateTime reads first.
    /// </summary>
    public void WriteDateTime(DateTime aValue)
    {
      WriteTypeId(DelphiValueType.vaDate);
      fWriter.Write(aValue.ToOADate());
    }

    public void WriteValue(byte aValue)
    {
      fWriter.Write(aValue);
    }

    /// <summary>
    /// Four untagged Int32 words in decimal.GetBits order, the same order ReadDecimal reads them
    /// back in.
    /// </summary>
    public void WriteDecimal(decimal aValue)
    {
      int[] bits = null;
      bits = decimal.GetBits(aValue);
      WriteInt32(bits[0], true);
      WriteInt32(bits[1], true);
      WriteInt32(bits[2], true);
      WriteInt32(bits[3], true);
    }

    /// <summary>
    /// A null or DBNull becomes a bare vaNull tag, except for Blob, which writes an untagged zero
    /// length so that ReadVariant's Blob path returns null. Direct casts throw InvalidCastException
    /// when the runtime type does not match the column, for example an int passed for Float.
    /// DataType values not listed write nothing.
    /// </summary>
    public void WriteVariant(object aValue, DataType aDataType)
    {
      if (aValue is DBNull || aValue == null)
      {
        if (aDataType == DataType.Blob) // write empty blob
          WriteInt32(0, true);
        else
          WriteTypeId(DelphiValueType.vaNull);
      }
      else
      {
        byte[] bytes = null;
        switch (aDataType)
        {
          case DataType.Unknown: throw new DAException("Invalid field type");
          case DataType.String:
          case DataType.WideString:
          case DataType.FixedChar:
          case DataType.FixedWideChar: WriteString((string)aValue); break;
          case DataType.DateTime: WriteDateTime((DateTime)aValue); break;
          case DataType.Float: WriteDouble((double)aValue); break;
          case DataType.Currency: WriteCurrency((decimal)aValue); break;
          case DataType.Decimal: WriteDecimal((decimal)aValue); break;
          case DataType.AutoInc:
          case DataType.Integer:
          case DataType.Byte:
          case DataType.ShortInt:
          case DataType.Word:
          // Every narrow integer type is written as vaInt32, so the reader returns int whatever
          // the column's width.
          case DataType.SmallInt: WriteInt32(Convert.ToInt32(aValue)); break;
          // Cardinal values keep their 32-bit pattern, so values above Int32.MaxValue fit the Int32 payload.
          case DataType.Cardinal: WriteInt32(unchecked((int)Convert.ToInt64(aValue))); break;
          case DataType.LargeInt:
          case DataType.LargeAutoInc:
          // Convert.ToInt64 throws OverflowException for unsigned values above Int64.MaxValue.
          case DataType.LargeUInt: WriteInt64(Convert.ToInt64(aValue)); break;
          case DataType.Boolean: WriteBoolean((bool)aValue); break;
          case DataType.Memo:
          case DataType.WideMemo: WriteString(Convert.ToString(aValue)); break;
          // Unlike WriteBlob, a variant blob is an untagged Int32 length followed by the raw
          // bytes.
          case DataType.Blob: bytes = (byte[])aValue;
            WriteInt32(bytes.Length, true);
            WriteBytes(bytes);
            break;
          default: break;
        }
      }
    }

    /// <summary>
    /// Raw writes through this object go to the same stream, in order with the typed writes.
    /// </summary>
    public BinaryWriter Writer 
    {
      get { return fWriter; }	
    }

  }
}
