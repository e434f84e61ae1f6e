/*
 * Carries an IP address under tag 0x40 as its raw network-order bytes, 4 for IPv4 and 16 for IPv6,
 * with Length and IntWrite both choosing the size from the address family.
 */
namespace BranoMex.SDK.Ldap
{
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;

    internal class BerIpAddress : BerValue
    {
        private IPAddress fValue;

        public BerIpAddress()
        {
			
        }
		
        public override BerType Type { get { return BerType.IpAddress; } }
		
        public override byte TypeTag
        {
            get { return 0x40; }
        }
		
        public override int Length
        {
            // Value must be set before Length or Write is used, since both read its address
            // family.
            get {
                if (fValue.AddressFamily != AddressFamily.InterNetworkV6)
                    return 4;
				
                return 16;
            }
        }

        protected override void IntWrite(BinaryWriter writer)
        {
            byte[] ss = fValue.GetAddressBytes();
            if (fValue.AddressFamily == AddressFamily.InterNetworkV6) {
                writer.Write(ss, 0, 16);
            }
            else {
                writer.Write(ss, 0, 4);
            }
        }

        protected override void IntRead(BinaryReader reader, byte code, int length)
        {
            // IPAddress accepts only 4- or 16-byte arrays, so content of any other length throws
            // here.
            fValue = new IPAddress(reader.ReadBytes(length));
        }

        public IPAddress Value
        {
            get { return fValue; }
            set { fValue = value; }
        }
		
        public override string ToString()
        {
          return Value == null ? "" : Value.ToString();
        }
    }
}
