/*
 * Encodes values into a binary stream in the layouts the matching reader decodes: little-endian
 * integers, Int32-prefixed strings, 10-byte extended doubles and OLE Automation dates.
 * WriteVariant converts an untyped value with Convert and dispatches on DataType. A record is
 * therefore a sequence whose order and types the reader must repeat exactly. All writes go to the
 * one BinaryWriter, which is also exposed through Writer.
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
	public class Bin2DelphiStreamWriter : DelphiStreamBase {
		readonly BinaryWriter fWriter;

		public Bin2DelphiStreamWriter(Stream aStream) : base(aStream) {
			// ASCII only affects WriteChars, because strings are turned into bytes before they are
			// written.
			this.fWriter = new BinaryWriter(aStream, Encoding.ASCII);
		}

		public void WriteByte(byte aValue) {
			fWriter.Write(aValue);
		}

		public void WriteBytes(byte[] aValue) {
			fWriter.Write(aValue);
		}

		public void WriteBoolean(bool aValue) {
			// True is written as byte 9 and false as 8, and the reader accepts only 9 as true.
			if (aValue)
				this.WriteByte(9);
			else
				this.WriteByte(8);
		}

		public void WriteInt16(short aValue) {
			fWriter.Write(aValue);
		}

		public void WriteInt32(int aValue) {
			fWriter.Write(aValue);
		}

		public void WriteInt64(long aValue) {
			fWriter.Write(aValue);
		}

		public void WriteGuid(Guid aValue) {
			fWriter.Write(aValue.ToByteArray());
		}

		public void WriteSByte(sbyte aValue) {
			fWriter.Write(aValue);
		}

		public void WriteChars(char[] aValue) {
			fWriter.Write(aValue);
		}

		public void WriteString(String aValue) {
			// The Int32 prefix is a byte count, so it can exceed the character count for non-ASCII
			// text. The reader decodes with the same Encoding.Default.
			byte[] data = Encoding.Default.GetBytes(aValue);
			int len = data.Length;
			this.WriteInt32(len);
			this.WriteBytes(data);
		}

		public void WriteWideString(String aValue) {
			byte[] data = Encoding.Unicode.GetBytes(aValue);
			int len = data.Length;
			// UTF-16 uses two bytes per char, so halving gives the char count: "abc" encodes to 6
			// bytes and a prefix of 3.
			len = len / 2;
			this.WriteInt32(len);
			this.WriteBytes(data);
		}

		public void WriteDateTime(DateTime aValue) {
			fWriter.Write(aValue.ToOADate());
		}

		public void WriteDouble(Double aValue) {
			// The base-class helper widens the double to 10 bytes, which matches ReadDouble's
			// fixed 10-byte read.
			byte[] data = DelphiStreamBase.DoubleToBytesInExtendedFormat(aValue);
			this.WriteBytes(data);
		}

		public void WriteDecimal(Decimal aValue) {
			// The mantissa words come before the flags word, in the order ReadDecimal passes them
			// to the decimal constructor.
			int[] data = Decimal.GetBits(aValue);
			this.WriteInt32(data[0]);
			this.WriteInt32(data[1]);
			this.WriteInt32(data[2]);
			this.WriteInt32(data[3]);
		}

		public void WriteCurrency(Decimal aValue) {
			fWriter.Write(DelphiStreamBase.DecimalToCurrency(aValue));
		}

		public void WriteBlob(string aValue) {
			this.WriteString(aValue);
		}

		public void WriteVariant(Object aValue, DataType aDataType) {
			// A DataType not listed here writes no bytes, and the reader likewise reads none for
			// it.
			switch (aDataType) {
				case DataType.WideString:
					// Convert.ToString turns null into an empty string, so a null value is written
					// as a zero-length prefix.
					this.WriteWideString(Convert.ToString(aValue));
					break;
				case DataType.String:
					this.WriteString(Convert.ToString(aValue));
					break;
				case DataType.DateTime:
					this.WriteDateTime(Convert.ToDateTime(aValue));
					break;
				case DataType.Double:
					this.WriteDouble(Convert.ToDouble(aValue));
					break;
				case DataType.Currency:
					this.WriteCurrency(Convert.ToDecimal(aValue));
					break;
				case DataType.BCD:
					this.WriteCurrency(Convert.ToDecimal(aValue));
					break;
				case DataType.Int32:
					this.WriteInt32(Convert.ToInt32(aValue));
					break;
				case DataType.VarInt32:
					this.WriteInt32(Convert.ToInt32(aValue));
					break;
				case DataType.Byte:
					this.WriteByte(Convert.ToByte(aValue));
					break;
				case DataType.SByte:
					this.WriteSByte(Convert.ToSByte(aValue));
					break;
				case DataType.Int16:
					this.WriteInt16(Convert.ToInt16(aValue));
					break;
				case DataType.VarInt16:
					this.WriteInt16(Convert.ToInt16(aValue));
					break;
				case DataType.UInt32:
					// Converting through Int64 lets values above Int32.MaxValue pass without
					// overflow, and then only the low 32 bits are kept: 4000000000 is written as
					// -294967296.
					this.WriteInt32(unchecked((int)Convert.ToInt64(aValue)));
					break;
				case DataType.Int64:
					this.WriteInt64(Convert.ToInt64(aValue));
					break;
				case DataType.VarUInt32:
					this.WriteInt64(Convert.ToInt64(aValue));
					break;
				case DataType.UInt64:
					this.WriteInt64(Convert.ToInt64(aValue));
					break;
				case DataType.Guid:
					// The value must already be a Guid here, and for Xml an XmlNode, because both
					// are cast directly. Xml is stored as its OuterXml string.
					this.WriteGuid((Guid)aValue);
					break;
				case DataType.Xml:
					this.WriteString(((XmlNode)aValue).OuterXml);
					break;
				case DataType.Decimal:
					this.WriteDecimal(Convert.ToDecimal(aValue));
					break;
				case DataType.Boolean:
					this.WriteBoolean(Convert.ToBoolean(aValue));
					break;
				case DataType.Object:
					this.WriteWideString(Convert.ToString(aValue));
					break;
				case DataType.Char:
					this.WriteString(Convert.ToString(aValue));
					break;
				case DataType.Blob:
					this.WriteBlob(Convert.ToString(aValue));
					break;
			}
		}

		public BinaryWriter Writer {
			get { return fWriter; }
		}
	}
}
