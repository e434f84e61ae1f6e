/*
 * Holds a BER value of tag 0x03 as a raw byte array that is read and written unchanged, so the
 * content length is simply the array length.
 */
namespace BranoMex.SDK.Ldap
{
  using System;
  using System.IO;

  internal class BerBinary : BerValue
  {
      private byte[] fValue;

      public BerBinary() : base()
      {

      }
      public override BerType Type { get { return BerType.BitString; } }

      protected override void IntRead(BinaryReader reader, byte code, int length)
      {
        // Takes exactly the declared content length; BerValue.Read has already rejected a length
        // beyond the end of a seekable stream.
        fValue = reader.ReadBytes(length);
      }

      protected override void IntWrite(BinaryWriter writer)
      {
        writer.Write(fValue);
      }

      public override int Length
      {
        get { return fValue.Length; }
      }

      public override byte TypeTag
      {
        get { return 0x03; }
      }

      public byte[] Value
      {
        get { return fValue; }
        set { fValue = value; }
      }

      public override string ToString()
      {
        return fValue != null ? Convert.ToString(fValue) : "";
      }
  }
}
