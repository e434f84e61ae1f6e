/*
 * Reads values from a stream in the tagged binary layout that DelphiStreamWriter produces, where
 * most values are a one-byte DelphiValueType tag followed by a payload whose width the tag
 * selects. Each typed reader consumes the tag and then its payload, so values must be read back in
 * the order they were written. ReadVariant peeks at the tag by reading one byte and moving
 * Position back one, then hands off to a typed reader, which reads the tag again. Blob and Decimal
 * variants are untagged: a blob is an Int32 length plus raw bytes, and a decimal is four raw Int32
 * words.
 */
using System;
using System.IO;
using System.Text;
using BranoMex.DataAbstract.Schema;

namespace BranoMex.DataAbstract.Delphi
{
  public class DelphiStreamReader : DelphiStreamBase
  {
    private readonly BinaryReader fReader;

    public DelphiStreamReader(Stream aStream)
      : base(aStream)
    {
      fReader = new BinaryReader(aStream);
    }

    public DelphiValueType ReadTypeId()
    {
      return (DelphiValueType)fReader.ReadByte();
    }

    /// <summary>
    /// With SkipType the four bytes are read as a raw Int32 with no tag, as ReadDecimal needs.
    /// Otherwise an 8-, 16- or 32-bit payload is sign-extended to int. Any other tag returns 0
    /// after consuming only the tag byte.
    /// </summary>
    public int ReadInteger(bool SkipType = false)
    {
      if (SkipType)
        return fReader.ReadInt32();
      DelphiValueType vt = ReadTypeId();
      switch (vt)
      {
        case DelphiValueType.vaInt8: return fReader.ReadSByte();
        case DelphiValueType.vaInt16: return fReader.ReadInt16();
        case DelphiValueType.vaInt32: return fReader.ReadInt32();
        default: return 0;
      }
    }

    /// <summary>
    /// Same dispatch as ReadInteger plus vaInt64; an unknown tag returns 0 and leaves its payload
    /// unread.
    /// </summary>
    public Int64 ReadInt64()
    {
      DelphiValueType vt = ReadTypeId();
      switch (vt)
      {
        case DelphiValueType.vaInt8: return fReader.ReadSByte();
        case DelphiValueType.vaInt16: return fReader.ReadInt16();
        case DelphiValueType.vaInt32: return fReader.ReadInt32();
        case DelphiValueType.vaInt64: return fReader.ReadInt64();
        default: return 0;
      }
    }

    /// <summary>
    /// The writer emits vaString only when the UTF-8 byte count equals the character count, so
    /// ReadChars with the reader's default UTF-8 decoding returns exactly that many characters.
    /// </summary>
    public string ReadString()
    {
      int size = 0;
      byte[] Buffer = null;
      DelphiValueType vt;
      vt = ReadTypeId();
      switch (vt)
      {
        case DelphiValueType.vaString: 
          size = fReader.ReadByte();
          if (size == 0) return "";
          return new string(fReader.ReadChars(size));
        case DelphiValueType.vaWString:
          size = fReader.ReadInt32();
          // A vaWString length counts UTF-16 code units, two bytes each, so a length of 3 reads 6
          // bytes.
          Buffer = fReader.ReadBytes(size * 2);
          return Encoding.Unicode.GetString(Buffer, 0, Buffer.Length);
        case DelphiValueType.vaUTF8String:
          size = fReader.ReadInt32();
          Buffer = fReader.ReadBytes(size);
          return Encoding.UTF8.GetString(Buffer, 0, Buffer.Length);
        case DelphiValueType.vaLString:
          size = fReader.ReadInt32();
          if (size == 0) return "";
          return new string(fReader.ReadChars(size));
        default: throw new DAException(DataAbstract.Properties.Resources.err_UnsupportedStringType, (int)vt);
      }
    }

    /// <summary>
    /// Accepts the one-byte length under vaString and the Int32 length under vaLString that
    /// WriteBlob emits; vaUTF8String shares the Int32 form.
    /// </summary>
    public byte[] ReadBlob()
    {
      int lenth = 0;
      DelphiValueType vt = ReadTypeId();
      switch (vt)
      {
        case DelphiValueType.vaString: lenth = fReader.ReadByte(); break;
        case DelphiValueType.vaUTF8String:
        case DelphiValueType.vaLString: lenth = fReader.ReadInt32(); break;
        default: throw new DAException(DataAbstract.Properties.Resources.err_UnsupportedStringType, (int)vt);
      }
      return ReadBytes(lenth);
    }

    /// <summary>
    /// vaExtended is a 10-byte extended float converted by the base class, vaDouble is 8 bytes and
    /// vaSingle is 4 bytes widened; any other tag yields 0.
    /// </summary>
    public double ReadDouble()
    {
      double result = 0;
      DelphiValueType vt = ReadTypeId();
      if (vt == DelphiValueType.vaExtended)
        return DelphiStreamBase.ExtendedAsBytesToDouble(fReader.ReadBytes(10));
      else if (vt == DelphiValueType.vaDouble) result = fReader.ReadDouble();
      else if (vt == DelphiValueType.vaSingle) result = fReader.ReadSingle();
      return result;
    }

    public float ReadSingle()
    {
      float result = 0;
      DelphiValueType vt = ReadTypeId();
      if (vt == DelphiValueType.vaExtended)
        return (float)DelphiStreamBase.ExtendedAsBytesToDouble(fReader.ReadBytes(10));
      else if (vt == DelphiValueType.vaDouble) result = (float)fReader.ReadDouble();
      else if (vt == DelphiValueType.vaSingle) result = fReader.ReadSingle();
      return result;
    }

    /// <summary>
    /// The tag is the whole value, so any tag other than vaTrue, including a non-boolean one, reads
    /// as false.
    /// </summary>
    public bool ReadBoolean()
    {
      return ReadTypeId() == DelphiValueType.vaTrue;
    }

    /// <summary>
    /// The payload is an Int64 scaled by 10,000, so 12345 becomes 1.2345m; any other tag returns 0
    /// with nothing more consumed.
    /// </summary>
    public decimal ReadCurrency()
    {
      DelphiValueType vt = ReadTypeId();
      if (vt != DelphiValueType.vaCurrency) return 0;
      return decimal.FromOACurrency(fReader.ReadInt64());
    }

    /// <summary>
    /// The count is narrowed to int and counts decoded characters, not bytes.
    /// </summary>
    public char[] ReadChars(long aCount)
    {
      return fReader.ReadChars((int)aCount);
    }
    public byte[] ReadBytes(long aCount)
    {
      return fReader.ReadBytes((int)aCount);
    }

    public DateTime ReadDateTime()
    {
      DelphiValueType vt = ReadTypeId();
      if (vt == DelphiValueType.vaDate)
        return DateTime.FromOADate(fReader.ReadDouble());

      // Without a vaDate tag the byte just read is rewound and treated as the first byte of an
      // untagged Int64 Windows file time.
      Position = Position - 1;
      return DateTime.FromFileTime(fReader.ReadInt64());
    }

    /// <summary>
    /// Returns one raw byte with no tag handling; ReadVariant uses it to peek at tags.
    /// </summary>
    public byte ReadValue()
    {
      return fReader.ReadByte();
    }

    /// <summary>
    /// The words follow decimal.GetBits order: the low, middle and high 32 bits of the 96-bit
    /// integer, then a flags word holding scale and sign. For example, 1.5m is 15, 0, 0 and 65536
    /// (scale 1 in bits 16 to 23).
    /// </summary>
    public decimal ReadDecimal()
    {
      int[] buffer = null;
      buffer = new int[4];
      buffer[0] = ReadInteger(true);
      buffer[1] = ReadInteger(true);
      buffer[2] = ReadInteger(true);
      buffer[3] = ReadInteger(true);
      return new decimal(buffer);
    }

    public object ReadVariant(DataType aDataType)
    {
      int size;
      byte b;
      switch (aDataType)
      {
        case DataType.Blob: 
          // A zero length means null, because WriteVariant writes 0 for a null blob; an empty
          // array therefore also comes back as null.
          size = fReader.ReadInt32();
          if (size == 0) return null;
          return ReadBytes(size);
        case DataType.Decimal:
          // Peek at the tag and rewind; a null marker is skipped explicitly, since ReadDecimal
          // would otherwise read it as part of the first word.
          b = ReadValue();
          Position = Position - 1;
          if (b == (byte)DelphiValueType.vaNull || b == (byte)DelphiValueType.vaNil)
          {
            Position = Position + 1; 
            return null;
          }
          return ReadDecimal();
        default:
          b = ReadValue();
          Position = Position - 1;
          // Dispatch is on the stored tag, not on aDataType, so the returned type follows the
          // stream; only a Cardinal's vaInt32 comes back as uint.
          switch ((DelphiValueType)b)
          {
            case DelphiValueType.vaInt8: return ReadInteger();
            case DelphiValueType.vaInt16: return ReadInteger();
            // The writer keeps a Cardinal's 32-bit pattern in a vaInt32.
            case DelphiValueType.vaInt32: return aDataType == DataType.Cardinal ? (object)unchecked((uint)ReadInteger()) : ReadInteger();
            case DelphiValueType.vaInt64: return ReadInt64();
            case DelphiValueType.vaString: return ReadString();
            case DelphiValueType.vaLString: return ReadString();
            case DelphiValueType.vaWString: return ReadString();
            case DelphiValueType.vaUTF8String: return ReadString();
            case DelphiValueType.vaSingle: return ReadSingle();
            case DelphiValueType.vaExtended: return ReadDouble();
            case DelphiValueType.vaCurrency: return ReadCurrency();
            case DelphiValueType.vaDate: return ReadDateTime();
            // ReadValue consumes the tag itself here, so the comparison is true only for vaTrue.
            case DelphiValueType.vaFalse: return ReadValue() == (byte)DelphiValueType.vaTrue;
            case DelphiValueType.vaTrue: return ReadValue() == (byte)DelphiValueType.vaTrue;
            // The rewind left the null tag unread, so it is skipped before returning null.
            case DelphiValueType.vaNil: Position = Position + 1; return null;
            case DelphiValueType.vaNull: Position = Position + 1; return null;
            default: throw new DAException("Invalid variant type " + ((DelphiValueType)b).ToString());
          }
      }
    }

    /// <summary>
    /// Reads through this object advance the same stream as the typed readers.
    /// </summary>
    public BinaryReader Reader 
    {
      get { return fReader; }	
    }

  }
}
