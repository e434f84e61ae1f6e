/*
 * Decodes values from a binary stream through a wrapped BinaryReader, reading the layout
 * Bin2StreamWriter produces. Fixed-size numbers are read directly. Strings, blobs and XML carry an
 * Int32 byte-count prefix before their payload. ReadVariant picks the decoder from a schema
 * DataType, so callers must read fields in exactly the order and with the same types they were
 * written in. Each read advances the one shared stream position.
 */
namespace BranoMex.DataAbstract
{
using System;
using System.IO;
using System.Text;
using System.Xml;

		public class Bin2StreamReader : DataStream
		{
			/// <summary>
			/// Used only by ReadString and, through it, ReadXml. ReadNullableString and
			/// ReadWideString use fixed encodings instead.
			/// </summary>
			private readonly Encoding fDefaultEncoding;
			private readonly BinaryReader fReader;

			public Bin2StreamReader(Stream stream,Encoding defaultEncoding) : base(stream)
			{
				this.fDefaultEncoding = defaultEncoding;
				// The reader is built without an encoding argument, so ReadChars decodes with
				// BinaryReader's UTF-8 default, not fDefaultEncoding.
				this.fReader = new BinaryReader(stream);
			}

			public byte ReadByte()
			{
				return this.fReader.ReadByte();
			}

			/// <summary>
			/// The remaining-length check needs a stream that reports Length and Position, which in
			/// practice means a seekable one. For example, with 10 bytes left a request for 12
			/// throws DAException instead of returning a short array.
			/// </summary>
			public byte[] ReadBytes(int count)
			{
				if (count > (this.fReader.BaseStream.Length - this.fReader.BaseStream.Position))
				{
					throw new DAException("Unexpected end of stream");
				}
				return this.fReader.ReadBytes(count);
			}

			public char[] ReadChars(int count)
			{
				if (count > (this.fReader.BaseStream.Length - this.fReader.BaseStream.Position))
				{
					throw new DAException("Unexpected end of stream");
				}
				return this.fReader.ReadChars(count);
			}

			/// <summary>
			/// Any non-zero byte counts as true, not just 1.
			/// </summary>
			public bool ReadBoolean()
			{
				return !(this.ReadByte() == 0);
			}

			public short ReadInt16()
			{
				return this.fReader.ReadInt16();
			}

			public int ReadInt32()
			{
				return this.fReader.ReadInt32();
			}

			public long ReadInt64()
			{
				return this.fReader.ReadInt64();
			}

			/// <summary>
			/// Reads an Int32 byte count, then that many bytes, and decodes them with the
			/// constructor's encoding. A count of 0 yields an empty string.
			/// </summary>
			public string ReadString()
			{
				int count = this.ReadInt32();
				byte[] buffer = this.ReadBytes(count);
				return this.fDefaultEncoding.GetString(buffer, 0, buffer.Length);
			}

			/// <summary>
			/// A negative count, which the writer stores as -1 for null, returns null without
			/// reading any payload. Other counts are decoded as UTF-8.
			/// </summary>
			public string ReadNullableString()
			{
				int count = this.ReadInt32();
				if (count < 0)
				{
					return null;
				}
				byte[] buffer = this.ReadBytes(count);
				return Encoding.UTF8.GetString(buffer, 0, (buffer != null) ? buffer.Length : 0);
			}

			/// <summary>
			/// The prefix counts bytes, not characters, in UTF-16 little-endian, so "ab" arrives as
			/// count 4.
			/// </summary>
			public string ReadWideString()
			{
				int count = this.ReadInt32();
				byte[] buffer = this.ReadBytes(count);
				return Encoding.Unicode.GetString(buffer, 0, (buffer != null) ? buffer.Length : 0);
			}

			public DateTime ReadDateTime()
			{
				// The double is an OLE Automation date: whole days plus the fraction of a day.
				return DateTime.FromOADate(this.fReader.ReadDouble());
			}

			public decimal ReadCurrency()
			{
				// The Int64 is the value scaled by 10000, so 12345 becomes 1.2345.
				return Decimal.FromOACurrency(this.ReadInt64());
			}

			public decimal ReadDecimal()
			{
				// The four Int32s are the Decimal.GetBits layout: low, middle and high 32 bits of
				// the 96-bit integer, then the sign and scale flags. Invalid flags make the
				// decimal constructor throw.
				int[] bits = new int[] { this.ReadInt32(), this.ReadInt32(), this.ReadInt32(), this.ReadInt32() };
				return new decimal(bits);
			}

			public double ReadDouble()
			{
				return this.fReader.ReadDouble();
			}

			public byte[] ReadBlob()
			{
				int count = this.ReadInt32();
				return this.ReadBytes(count);
			}

			public XmlElement ReadXml()
			{
				// An empty or malformed string makes LoadXml throw XmlException.
				string xml = this.ReadString();
				XmlDocument doc = new XmlDocument();
				// With no resolver, external references in the document are not fetched while
				// loading.
				doc.XmlResolver = null;
				doc.LoadXml(xml);
				return doc.DocumentElement;
			}

			public Guid ReadGuid()
			{
				// Exactly 36 bytes with no length prefix: the hyphenated hex text form of a Guid,
				// as WriteGuid emits it.
				byte[] data = this.ReadBytes(0x24);
				string str = Encoding.UTF8.GetString(data, 0, data.Length);
				return new Guid(str);
			}

			/// <summary>
			/// Types with no case here return null after consuming nothing. Unsigned 16- and 32-bit
			/// types reinterpret the signed bits, so Int32 -1 comes back as 4294967295u. Cardinal,
			/// LargeUInt and UInt64 are returned as signed long.
			/// </summary>
			public object ReadVariant(BranoMex.DataAbstract.Schema.DataType dataType)
            {
                switch (dataType)
                {
                    case BranoMex.DataAbstract.Schema.DataType.Char:
                    case BranoMex.DataAbstract.Schema.DataType.WChar:
                    case BranoMex.DataAbstract.Schema.DataType.WideString:
                    case BranoMex.DataAbstract.Schema.DataType.WideMemo:
                    case BranoMex.DataAbstract.Schema.DataType.FixedWideChar:
                        return ReadWideString();
                    case BranoMex.DataAbstract.Schema.DataType.AnsiChar:
                    case BranoMex.DataAbstract.Schema.DataType.AnsiString:
                    case BranoMex.DataAbstract.Schema.DataType.String:
                    case BranoMex.DataAbstract.Schema.DataType.Memo:
                    case BranoMex.DataAbstract.Schema.DataType.FixedChar:
                        return ReadString();
                    case BranoMex.DataAbstract.Schema.DataType.DateTime:
                        return ReadDateTime();
                    case BranoMex.DataAbstract.Schema.DataType.Double:
                    case BranoMex.DataAbstract.Schema.DataType.Float:
                        return ReadDouble();
                    case BranoMex.DataAbstract.Schema.DataType.Currency:
                        return ReadCurrency();
                    case BranoMex.DataAbstract.Schema.DataType.Single:
                    case BranoMex.DataAbstract.Schema.DataType.SingleFloat:
                        return ReadSingle();
                    case BranoMex.DataAbstract.Schema.DataType.Integer:
                    case BranoMex.DataAbstract.Schema.DataType.AutoInc:
                    case BranoMex.DataAbstract.Schema.DataType.Word:
                        return ReadInt32();
                    case BranoMex.DataAbstract.Schema.DataType.UInt32:
                        return unchecked((uint)ReadInt32());
                    case BranoMex.DataAbstract.Schema.DataType.Byte:
                        return ReadByte();
                    case BranoMex.DataAbstract.Schema.DataType.SByte:
                    case BranoMex.DataAbstract.Schema.DataType.ShortInt:
                        return ReadSByte();
                    case BranoMex.DataAbstract.Schema.DataType.SmallInt:
                        return ReadInt16();
                    case BranoMex.DataAbstract.Schema.DataType.UInt16:
                        return unchecked((ushort)ReadInt16());
                    case BranoMex.DataAbstract.Schema.DataType.Int64:
                    case BranoMex.DataAbstract.Schema.DataType.Int32:
                    case BranoMex.DataAbstract.Schema.DataType.BigInt:
                    case BranoMex.DataAbstract.Schema.DataType.LargeInt:
                    case BranoMex.DataAbstract.Schema.DataType.LargeAutoInc:
                    case BranoMex.DataAbstract.Schema.DataType.Cardinal:
                    case BranoMex.DataAbstract.Schema.DataType.LargeUInt:
                    case BranoMex.DataAbstract.Schema.DataType.UInt64:
                        return ReadInt64();
                    case BranoMex.DataAbstract.Schema.DataType.Guid:
                        return ReadGuid();
                    case BranoMex.DataAbstract.Schema.DataType.Xml:
                        return ReadXml();
                    case BranoMex.DataAbstract.Schema.DataType.Decimal:
                        return ReadDecimal();
                    case BranoMex.DataAbstract.Schema.DataType.Boolean:
                        return ReadBoolean();
                    case BranoMex.DataAbstract.Schema.DataType.Blob:
                        return ReadBlob();
                    default:
                        return null;
                }
             }


			public float ReadSingle()
			{
				return this.fReader.ReadSingle();
			}

			public sbyte ReadSByte()
			{
				return this.fReader.ReadSByte();
			}

			/// <summary>
			/// Exposes the same BinaryReader, so reads through it move the position this class
			/// reads from.
			/// </summary>
			public BinaryReader Reader
			{
				get
				{
					return this.fReader;
				}
			}
		}
}
