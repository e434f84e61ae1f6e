/*
 * Encodes an unsigned 32-bit value big-endian in as few bytes as it needs, with no sign byte
 * added, and keeps whichever tag it was read with, defaulting to 0x41. BerValue.Read sends tags
 * 0x41 to 0x43 here, and decoding is handed to Asn1.DecodeUInt.
 */
namespace BranoMex.SDK.Ldap
{
    using System;
    using System.IO;

    internal class BerUInteger : BerValue
    {
        private byte fTypeTag;

        private uint fValue;

        public BerUInteger()
            : base()
        {
            fTypeTag = 0x41;
        }

        public override BerType Type { get { return BerType.UInteger; } }

        protected override void IntRead(BinaryReader reader, byte code, int length)
        {
            fTypeTag = code;
            fValue = Asn1.DecodeUInt(reader, length);
        }

        protected override void IntWrite(BinaryWriter writer)
        {
            // Each branch writes the most significant byte first; for example 0x1234 falls in the
            // second branch and is written as 0x12 then 0x34, while 200 stays the single byte
            // 0xC8.
            if (fValue < 0x00000100) {
                writer.Write((byte)fValue);
            }
            else if (fValue < 0x00010000) {
                writer.Write((byte)(fValue >> 8));
                writer.Write((byte)fValue);
            }
            else if (fValue < 0x01000000) {
                writer.Write((byte)(fValue >> 16));
                writer.Write((byte)(fValue >> 8));
                writer.Write((byte)fValue);
            }
            else {
                writer.Write((byte)(fValue >> 24));
                writer.Write((byte)(fValue >> 16));
                writer.Write((byte)(fValue >> 8));
                writer.Write((byte)fValue);
            }
        }

        public override int Length
        {
            get {
                // These thresholds must match the branches in IntWrite, because the header length
                // comes from here before the content is written.
                if (fValue < 0x00000100)
                    return 1;

                if (fValue < 0x00010000)
                    return 2;

                if (fValue < 0x01000000)
                    return 3;

                return 4;
            }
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

        public uint Value
        {
            get { return fValue; }
            set { fValue = value; }
        }

        public override string ToString()
        {
            return fValue.ToString();
        }
    }
}
