namespace BranoMex.SDK.Ldap
{
  using System;
	
  /// <summary>
  /// Stored through BerInteger, so only the tag differs on the wire. On read, any nonzero content
  /// byte means true.
  /// </summary>
  class BerBoolean : BerInteger
  {
      public BerBoolean() : base() { }

      public BerBoolean(bool value)
      {
          Value = value;
      }

      public new bool Value
      {
        get { return base.Value != 0; }
        // True is stored as -1, so Length and IntWrite encode it as the single content byte 0xff.
        set { base.Value = value ? -1 : 0; }
      }

      public override BerType Type
      {
        get { return BerType.Boolean; }
      }

      public override byte TypeTag
      {
        get { return 0x01; }
      }

      public override string ToString()
      {
        return Value.ToString();
      }
  }
}
