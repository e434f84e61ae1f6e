/*
 * Decodes values from a binary stream through a BinaryReader: little-endian integers,
 * Int32-prefixed strings, 10-byte extended doubles and OLE Automation dates. ReadVariant picks a
 * typed reader from a DataType, so the caller must know each value's type and read values in the
 * order they were written. Every read, including reads made through the Reader property, advances
 * the same stream position.
 */
using System;
using System.Text;
using System.Xml;
using System.IO;
using System.Data;
using BranoMex.DataAbstract.Schema;
using System.Runtime.InteropServices;

namespace BranoMex.DataAbstract.Delphi {
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class Bin2DelphiStreamReader : DelphiStreamBase {
		private readonly BinaryReader fReader;

		public Bin2DelphiStreamReader(Stream aStream) : base(aStream) {
			this.fReader = new BinaryReader(aStream);
		}

		public byte ReadByte() {
			return fReader.ReadByte();
		}

		public byte[] ReadBytes(long aCount) {
			return fReader.ReadBytes((int)aCount);
		}

		public char[] ReadChars(long aCount) {
			return fReader.ReadChars((int)aCount);
		}

		public bool ReadBoolean() {
			// Only the byte 9 counts as true. The writer's false marker 8 and every other byte
			// read as false.
			return this.ReadByte() == 9;
		}

		public short ReadInt16() {
			return fReader.ReadInt16();
		}

		public int ReadInt32() {
			return fReader.ReadInt32();
		}

		public long ReadInt64() {
			return fReader.ReadInt64();
		}

		public string ReadString() {
			// The prefix counts bytes of Encoding.Default output, not characters. A prefix of 0
			// reads nothing and yields an empty string.
			int cnt = this.ReadInt32();
			byte[] data = this.ReadBytes(cnt);
			return Encoding.Default.GetString(data, 0, data.Length);
		}

		public string ReadWideString() {
			int cnt = this.ReadInt32();
			// The prefix counts UTF-16 characters, so it is doubled to get bytes: a prefix of 3
			// reads 6 bytes, such as "abc".
			cnt *= 2;
			byte[] data = this.ReadBytes(cnt);
			return Encoding.Unicode.GetString(data, 0, data.Length);
		}

		public DateTime ReadDateTime() {
			// Dates are 8-byte OLE Automation doubles, not the 10-byte layout that ReadDouble
			// uses.
			return DateTime.FromOADate(fReader.ReadDouble());
		}

		public decimal ReadCurrency() {
			return DelphiStreamBase.CurrencyToDecimal(this.ReadInt64());
		}

		public decimal ReadDecimal() {
			// The four Int32s arrive in Decimal.GetBits order: the low, middle and high words of
			// the 96-bit mantissa, then the sign and scale flags.
			int[] bits = new int[4];
			bits[0] = this.ReadInt32();
			bits[1] = this.ReadInt32();
			bits[2] = this.ReadInt32();
			bits[3] = this.ReadInt32();
			return new decimal(bits);
		}

		public double ReadDouble() {
			byte[] data = this.ReadBytes(10);
			return DelphiStreamBase.ExtendedAsBytesToDouble(data);
		}

		public string ReadBlob() {
			return this.ReadString();
		}

		public XmlElement ReadXml() {
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(this.ReadString());
			return doc.DocumentElement;
		}

		public Guid ReadGuid() {
			return new Guid(this.ReadBytes(16));
		}

		public object ReadVariant(DataType aDataType) {
			object lret = null;
			switch (aDataType) {
				case DataType.WideString:
					lret = this.ReadWideString();
					break;
				case DataType.String:
					lret = this.ReadString();
					break;
				case DataType.DateTime:
					lret = this.ReadDateTime();
					break;
				case DataType.Double:
					lret = this.ReadDouble();
					break;
				case DataType.Currency:
					lret = this.ReadCurrency();
					break;
				case DataType.BCD:
					// BCD shares the Currency layout of a single 8-byte integer.
					lret = this.ReadCurrency();
					break;
				case DataType.Int32:
					lret = this.ReadInt32();
					break;
				case DataType.VarInt32:
					lret = this.ReadInt32();
					break;
				case DataType.Byte:
					lret = this.ReadByte();
					break;
				case DataType.SByte:
					lret = this.ReadSByte();
					break;
				case DataType.Int16:
					lret = this.ReadInt16();
					break;
				case DataType.VarInt16:
					lret = this.ReadInt16();
					break;
				case DataType.UInt32:
					// The raw 32 bits are reinterpreted, so a stored -294967296 comes back as
					// 4000000000.
					lret = unchecked((uint)this.ReadInt32());
					break;
				case DataType.Int64:
					lret = this.ReadInt64();
					break;
				case DataType.VarUInt32:
					// VarUInt32 occupies 8 bytes, unlike UInt32.
					lret = this.ReadInt64();
					break;
				case DataType.UInt64:
					lret = this.ReadInt64();
					break;
				case DataType.Guid:
					lret = this.ReadGuid();
					break;
				case DataType.Xml:
					// Xml comes back as the raw string and is not parsed the way ReadXml parses
					// it.
					lret = this.ReadString();
					break;
				case DataType.Decimal:
					lret = this.ReadDecimal();
					break;
				case DataType.Boolean:
					lret = this.ReadBoolean();
					break;
				case DataType.Object:
					lret = this.ReadWideString();
					break;
				case DataType.Char:
					lret = this.ReadString();
					break;
				case DataType.Blob:
					lret = this.ReadBlob();
					break;
			}
			// A DataType not listed above reads no bytes and returns null.
			return lret;
		}

		public float ReadSingle() {
			return this.fReader.ReadSingle();
		}

		public sbyte ReadSByte() {
			return this.fReader.ReadSByte();
		}

		public BinaryReader Reader {
			get { return fReader; }
		}
	}
}
