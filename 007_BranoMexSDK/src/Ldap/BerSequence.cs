/*
 * Represents a constructed BER value whose content is a list of nested BerValue items. The tag is
 * stored rather than fixed, so one class serves the sequence, set and other constructed tags that
 * BerValue.Read maps here. Writing emits each child's full encoding in order, and reading parses
 * the content bytes back into children by calling BerValue.Read recursively.
 */
namespace BranoMex.SDK.Ldap
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    internal class BerSequence : BerValue
    {
        private readonly List<BerValue> fItems;

        private byte fTypeTag;

        public BerSequence()
        {
            fItems = new List<BerValue>();
            this.fTypeTag = 0x30;
        }

        public BerSequence(byte code, params BerValue[] args) : this()
        {
            this.fTypeTag = code;
            if (args != null)
                fItems.AddRange(args);
        }
		
        public IList<BerValue> Items { get { return fItems; } }

        public override BerType Type { get { return BerType.Sequence; } }
		
        public override byte TypeTag
        {
            get { return fTypeTag; }
        }
		
        public byte TypeCodeTag
        {
            get { return fTypeTag; }
            set { fTypeTag = value; }
        }

        /// <summary>
        /// Content length is the sum of every child's TotalLength, headers included, so nested
        /// sequences are sized from the innermost outward.
        /// </summary>
        public override int Length
        {
            get {
                int length = 0;
                for (int n = 0; n < fItems.Count; n++) {
                    length += fItems[n].TotalLength;
                }
                return length;
            }
        }

        protected override void IntWrite(BinaryWriter writer)
        {
            for (int n = 0; n < fItems.Count; n++) {
                fItems[n].Write(writer);
            }
        }

        protected override void IntRead(BinaryReader reader, byte code, int length)
        {
            fTypeTag = code;
            // The whole content is copied into a separate buffer so parsing the children cannot
            // run past this value's declared length.
            byte[] ss = reader.ReadBytes(length);
            fItems.Clear();
            BinaryReader reader2 = new BinaryReader(new MemoryStream(ss, false));
            // PeekChar returns -1 once the buffer is exhausted, which ends the loop.
            while (reader2.PeekChar() >= 0) {
                fItems.Add(Read(reader2));
            }
        }
		
        public override string ToString()
        {
            StringBuilder ss = new StringBuilder();
            ss.Append("{");
            for (int n = 0; n < Items.Count; n++) {
                if (n != 0)
                    ss.Append(", ");
                ss.Append(Items[n]);
            }
            ss.Append("}");
			
            return ss.ToString();
        }
    }
}
