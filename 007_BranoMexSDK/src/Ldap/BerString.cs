/*
 * Stores text as UTF-8 content bytes under a settable tag that defaults to 0x04; Length counts
 * encoded bytes, not characters, so "é" has Length 2.
 */
namespace BranoMex.SDK.Ldap
{
  using System;
  using System.IO;
  using System.Text;

  internal class BerString : BerValue
  {
    private byte fTypeTag;
    private string fValue;

    public BerString()
      : base()
    {
      fTypeTag = 0x04;
    }

    public BerString(byte typeTag, string value)
      : this()
    {
      fValue = value;
      fTypeTag = typeTag;
    }

    public override BerType Type { get { return BerType.String; } }

    public override int Length
    {
      // A null Value encodes as empty content, since IntWrite also writes nothing for null;
      // reading that back yields an empty string, not null.
      get { return fValue != null ? Encoding.UTF8.GetByteCount(fValue) : 0; }
    }

    protected override void IntWrite(BinaryWriter writer)
    {
      if (fValue != null)
        writer.Write(Encoding.UTF8.GetBytes(fValue));
    }

    protected override void IntRead(BinaryReader reader, byte code, int length)
    {
      fTypeTag = code;
      byte[] ss = reader.ReadBytes(length);
      fValue = Encoding.UTF8.GetString(ss, 0, ss.Length);
    }

    public override byte TypeTag
    {
      get { return fTypeTag; }
    }

    public byte TypeCodeTag
    {
      get { return fTypeTag; }
      set { fTypeTag = value; }
    }

    public string Value
    {
      get { return fValue; }
      set { fValue = value; }
    }

    public override string ToString()
    {
      if (fValue == null)
        return "";
      // Embedded quotes are doubled, so a"b is shown as "a""b".
      return "\"" + fValue.Replace("\"", "\"\"") + "\"";
    }
  }
}
