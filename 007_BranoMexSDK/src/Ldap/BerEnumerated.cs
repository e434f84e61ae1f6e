/*
 * Reuses BerInteger's signed minimal-length encoding and decoding for tag 0x0a, changing only the
 * reported type and tag.
 */
namespace BranoMex.SDK.Ldap
{
    using System;

	internal class BerEnumerated : BerInteger
    {
        public BerEnumerated() : base()
        {
			
        }
		
        public BerEnumerated(int value) : base(value)
        {
            Value = value;
        }
		
		public override BerType Type { get { return BerType.Enumerated; } }
		
        public override byte TypeTag
        {
            get { return 0x0a; }
        }
		
    }
}
