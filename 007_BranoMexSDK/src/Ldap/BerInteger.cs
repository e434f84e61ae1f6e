/*
 * Encodes and decodes a signed 32-bit BER integer in the fewest big-endian two's-complement bytes
 * that keep the sign bit correct. Length and IntWrite pick the same byte count from the same
 * ranges, and decoding is left to Asn1.DecodeInt.
 */
namespace BranoMex.SDK.Ldap
{
  using System;
  using System.IO;

  internal class BerInteger : BerValue
  {
    private int fValue;

    public BerInteger()
      : base()
    {
    }

    public BerInteger(int val)
      : base()
    {
      fValue = val;
    }

    public override BerType Type { get { return BerType.Integer; } }

    public override int Length
    {
      // Positive values need an extra byte once the top bit of the last byte would be set, so 127
      // takes 1 byte but 128 takes 2; negative values fit in one byte down to -128.
      get {
        if (fValue < 0) {
          if (fValue >= -0x80)
            return 1;
          if (fValue >= -0x8000)
            return 2;
          if (fValue >= -0x800000)
            return 3;
          return 4;
        }
        if (fValue < 0x80)
          return 1;
        if (fValue < 0x8000)
          return 2;
        if (fValue < 0x800000)
          return 3;
        return 4;
      }
    }

    public override byte TypeTag
    {
      get { return 0x02; }
    }

    public int Value
    {
      get { return fValue; }
      set { fValue = value; }
    }

    protected override void IntRead(BinaryReader reader, byte code, int length)
    {
      fValue = Asn1.DecodeInt(reader, length);
    }

    protected override void IntWrite(BinaryWriter writer)
    {
      ushort us;
      uint ui;

      // The casts to ushort and uint keep the two's-complement bit pattern, so the shifts emit
      // sign-extended bytes; for example -129 becomes 0xFF7F and is written as 0xFF then 0x7F.
      if (fValue < 0) {
        if (fValue >= -0x80) {
          writer.Write((byte) fValue);
        }
        else if (fValue >= -0x8000) {
          us = (ushort) fValue;
          writer.Write((byte) (us >> 8));
          writer.Write((byte) us);
        }
        else if (fValue >= -0x800000) {
          ui = (uint) fValue;
          writer.Write((byte) (ui >> 16));
          writer.Write((byte) (ui >> 8));
          writer.Write((byte) ui);
        }
        else {
          ui = (uint) fValue;
          writer.Write((byte) (ui >> 24));
          writer.Write((byte) (ui >> 16));
          writer.Write((byte) (ui >> 8));
          writer.Write((byte) ui);
        }
      }
      else {
        // Must stay in step with Length, because the header written before this content uses that
        // count; for example 200 is written as 0x00 then 0xC8.
        if (fValue < 0x80) {
          writer.Write((byte) fValue);
        }
        else if (fValue < 0x8000) {
          us = (ushort) fValue;
          writer.Write((byte) (us >> 8));
          writer.Write((byte) us);
        }
        else if (fValue < 0x800000) {
          ui = (uint) fValue;
          writer.Write((byte) (ui >> 16));
          writer.Write((byte) (ui >> 8));
          writer.Write((byte) ui);
        }
        else {
          ui = (uint) fValue;
          writer.Write((byte) (ui >> 24));
          writer.Write((byte) (ui >> 16));
          writer.Write((byte) (ui >> 8));
          writer.Write((byte) ui);
        }
      }
    }

    public override string ToString()
    {
      return fValue.ToString();
    }
  }
}
