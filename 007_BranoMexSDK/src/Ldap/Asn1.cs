namespace BranoMex.SDK.Ldap
{
  using System.IO;

  /// <summary>Kind of a BER value.</summary>
  internal enum BerType
  {
    /// <summary>
    /// A Boolean carries one content byte.
    /// </summary>
    Boolean,
    Integer,
    BitString,
    String,
    Enumerated,
    UInteger,
    IpAddress,
    Sequence,
    Other
  }

  /// <summary>
  /// BER (X.690) tag and definite length headers, and the big-endian integer contents.
  /// </summary>
  internal static class Asn1
  {
    public static void Encode(BinaryWriter writer, byte tag, int length)
    {
      writer.Write(tag);
      // Short form: a length below 128 takes one byte.
      if (length < 0x80) {
        writer.Write((byte)length);
        return;
      }
      // Long form: 0x80 plus the count of length bytes, then those bytes big-endian. For example,
      // 300 (0x12C) is written as 0x82 0x01 0x2C.
      int count = (length & 0xff000000) != 0 ? 4 : (length & 0xff0000) != 0 ? 3 : (length & 0xff00) != 0 ? 2 : 1;
      writer.Write((byte)(0x80 | count));
      for (int i = count - 1; i >= 0; i--)
        writer.Write((byte)(length >> (i * 8)));
    }

    public static void Decode(BinaryReader reader, out byte tag, out int length)
    {
      tag = reader.ReadByte();
      byte first = reader.ReadByte();
      if ((first & 0x80) == 0) {
        length = first;
        return;
      }
      int count = first & 0x7f;
      // A count of 0 is the indefinite form. More than four bytes cannot fit an int.
      if (count == 0 || count > 4)
        throw new InvalidDataException("Unsupported BER length form");
      length = 0;
      for (int i = 0; i < count; i++)
        length = (length << 8) | reader.ReadByte();
    }

    /// <summary>Two's complement big-endian integer of the given byte count.</summary>
    public static int DecodeInt(BinaryReader reader, int length)
    {
      if (length <= 0)
        return 0;
      // The sbyte cast sign-extends the first byte, so 0xFF 0x38 reads as -200.
      int result = (sbyte)reader.ReadByte();
      for (int i = 1; i < length; i++)
        result = (result << 8) | reader.ReadByte();
      return result;
    }

    public static uint DecodeUInt(BinaryReader reader, int length)
    {
      // There is no sign extension here: 0xFF 0x38 reads as 65336.
      uint result = 0;
      for (int i = 0; i < length; i++)
        result = (result << 8) | reader.ReadByte();
      return result;
    }
  }
}
