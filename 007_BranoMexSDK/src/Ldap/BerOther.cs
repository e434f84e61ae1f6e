/*
 * Keeps any value whose tag BerValue.Read does not recognise as opaque bytes together with the tag
 * it arrived with, so it can be written back unchanged.
 */
namespace BranoMex.SDK.Ldap
{
  using System;
  using System.IO;

  internal class BerOther : BerValue
  {
    private byte[] fValue;
    /// <summary>
    /// Shared by TypeTag and TypeCodeTag; a default-constructed instance reports tag 0 until one is
    /// set or read.
    /// </summary>
    private byte fTypeTag;

    public BerOther()
      : base()
    { }

    public override BerType Type { get { return BerType.Other; } }

    public override int Length
    {
      get { return fValue.Length; }
    }

    protected override void IntWrite(BinaryWriter writer)
    {
      writer.Write(fValue);
    }

    protected override void IntRead(BinaryReader reader, byte code, int length)
    {
      fTypeTag = code;
      fValue = reader.ReadBytes(length);
    }

    public override byte TypeTag
    {
      get { return fTypeTag; }
    }

    public byte[] Value
    {
      get { return fValue; }
      set { fValue = value; }
    }

    public byte TypeCodeTag
    {
      get { return fTypeTag; }
      set { fTypeTag = value; }
    }

    public override string ToString()
    {
      return fValue != null ? Convert.ToString(fValue) : "";
    }
  }
}
