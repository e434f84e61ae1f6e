/*
 * Defines the common shape of every BER value and turns raw input into the right subclass. Write
 * emits the tag and length header through Asn1.Encode and then the subclass content, so each
 * subclass's Length must equal the bytes its IntWrite produces. Read decodes a header, picks a
 * subclass from the tag byte and lets it parse exactly that many content bytes.
 */
namespace BranoMex.SDK.Ldap
{
  using System;
  using System.IO;

  internal abstract class BerValue
  {
    public abstract BerType Type { get; }
    public abstract byte TypeTag { get; }
    public abstract int Length { get; }
    protected abstract void IntWrite(BinaryWriter writer);
    protected abstract void IntRead(BinaryReader reader, byte code, int length);

    protected BerValue()
    {
    }

    public void Write(BinaryWriter writer)
    {
      Asn1.Encode(writer, TypeTag, Length);
      IntWrite(writer);
    }

    /// <summary>
    /// Counts the full encoding: the content, one tag byte, and either one short-form length byte
    /// or one byte plus the length's own byte count; for example Length 300 (0x12C) gives 300 + 3 +
    /// 1 = 304.
    /// </summary>
    public int TotalLength
    {
      get {
        int i = Length;
        if (i < 0x80)
          i++;
        else if ((i & 0xff000000) != 0)
          i += 5;
        else if ((i & 0xff0000) != 0)
          i += 4;
        else if ((i & 0xff00) != 0)
          i += 3;
        else
          i += 2;
        i++;
        return i;
      }
    }

    public static BerValue Read(BinaryReader reader)
    {
      int length;
      byte code;
      Asn1.Decode(reader, out code, out length);
      return Read(reader, length, code);
    }

    public static BerValue Read(byte[] val, int len, byte code)
    {
      return Read(new BinaryReader(new MemoryStream(val, false)), len, code);
    }

    public static BerValue Read(BinaryReader reader, int length, byte code)
    {
      if (length < 0)
        throw new InvalidDataException("Negative BER length");
      Stream stream = reader.BaseStream;
      // Only a seekable stream can be checked in advance against the bytes that remain.
      if (stream.CanSeek && length > stream.Length - stream.Position)
        throw new EndOfStreamException("BER length exceeds the available data");

      BerValue value;
      switch (code) {
        case 0x01:
          value = new BerBoolean();
          break;
        case 0x02:
          value = new BerInteger();
          break;
        case 0x03:
          value = new BerBinary();
          break;
        case 0x04:
          value = new BerString();
          break;
        case 0x0a:
          value = new BerEnumerated();
          break;
        case 0x41:
        case 0x42:
        case 0x43:
          value = new BerUInteger();
          break;
        case 0x30:
        case 0x31:
        case 0xa3:
          value = new BerSequence();
          break;
        case 0x40:
          value = new BerIpAddress();
          break;
        case 0x44:
          value = new BerString();
          break;
        default:
          // Tags 0x60 to 0x78 are parsed as constructed sequences; any other unknown tag is kept
          // as raw bytes in BerOther.
          if (code >= 0x60 && code <= 0x78) {
            value = new BerSequence();
          }
          else {
            value = new BerOther();
          }
          break;
      }
      value.IntRead(reader, code, length);
      return value;
    }
  }
}
