/*
 * Encodes values into a binary stream through a wrapped BinaryWriter, producing the layout
 * Bin2StreamReader decodes. Numbers are written little-endian as BinaryWriter lays them out.
 * Strings and blobs get an Int32 byte-count prefix, GUIDs a fixed 36-byte text form. WriteVariant
 * converts a boxed value with System.Convert according to a schema DataType, then calls the
 * matching typed writer. The reading side must therefore request the same types in the same order.
 */
namespace BranoMex.DataAbstract
{
using System;
using System.IO;
using System.Text;
using System.Xml;

		public class Bin2StreamWriter : DataStream
		{
			private readonly Encoding fDefaultEncoding;
			private readonly BinaryWriter fWriter;

			public Bin2StreamWriter(Stream stream,Encoding defaultEncoding) : base(stream)
			{
				this.fDefaultEncoding = defaultEncoding;
				// The encoding passed to BinaryWriter affects only the char-based Write overloads,
				// here WriteChars. The explicit byte-count writers encode their strings
				// themselves.
				this.fWriter = new BinaryWriter(stream, defaultEncoding);
			}

			public void WriteByte(byte value)
			{
				this.fWriter.Write(value);
			}

			public void WriteBytes(byte[] value)
			{
				this.fWriter.Write(value);
			}

			public void WriteChars(char[] value)
			{
				this.fWriter.Write(value);
			}

			/// <summary>
			/// Writes exactly 1 or 0, while the reader accepts any non-zero byte as true.
			/// </summary>
			public void WriteBoolean(bool value)
			{
				this.WriteByte((value) ? ((byte)1) : ((byte)0));
			}

			public void WriteInt16(short value)
			{
				this.fWriter.Write(value);
			}

			public void WriteInt32(int value)
			{
				this.fWriter.Write(value);
			}

			public void WriteInt64(long value)
			{
				this.fWriter.Write(value);
			}

			/// <summary>
			/// A null value makes GetBytes throw ArgumentNullException. Use WriteNullableString
			/// when null must survive the round trip.
			/// </summary>
			public void WriteString(string value)
			{
				byte[] bytes = this.fDefaultEncoding.GetBytes(value);
				int count = bytes.Length;
				this.WriteInt32(count);
				this.WriteBytes(bytes);
			}

			/// <summary>
			/// Null is marked by a count of -1 with no payload bytes. Every other string, including
			/// an empty one, is written as UTF-8 with its real byte count.
			/// </summary>
			public void WriteNullableString(string value)
			{
				if (value == null)
				{
					this.WriteInt32(-1);
				}
				else
				{
					byte[] buffer = Encoding.UTF8.GetBytes(value);
					int count = buffer.Length;
					this.WriteInt32(count);
					this.WriteBytes(buffer);
				}
			}

			/// <summary>
			/// The prefix is the UTF-16 byte length, twice the character count for text without
			/// surrogate pairs.
			/// </summary>
			public void WriteWideString(string value)
			{
				byte[] bytes = Encoding.Unicode.GetBytes(value);
				int num = bytes.Length;
				this.WriteInt32(num);
				this.WriteBytes(bytes);
			}

			public void WriteDateTime(DateTime value)
			{
				this.fWriter.Write(value.ToOADate());
			}

			/// <summary>
			/// Stores the value times 10000 as an Int64, so 1.2345 becomes 12345. ToOACurrency
			/// throws OverflowException when that scaled value does not fit.
			/// </summary>
			public void WriteCurrency(decimal value)
			{
				this.fWriter.Write(Decimal.ToOACurrency(value));
			}

			/// <summary>
			/// Order must match ReadDecimal: low, middle and high integer words, then the flags
			/// word holding the sign and scale.
			/// </summary>
			public void WriteDecimal(decimal value)
			{
				int[] bits = Decimal.GetBits(value);
				this.WriteInt32(bits[0]);
				this.WriteInt32(bits[1]);
				this.WriteInt32(bits[2]);
				this.WriteInt32(bits[3]);
			}

			public void WriteDouble(double value)
			{
				this.fWriter.Write(value);
			}

			/// <summary>
			/// The Int32 prefix is the array length. A null array throws before anything is
			/// written.
			/// </summary>
			public void WriteBlob(byte[] value)
			{
				int count = value.Length;
				this.WriteInt32(count);
				this.WriteBytes(value);
			}

			/// <summary>
			/// Convert.ToString on a Guid gives the 36-character hyphenated form, all ASCII, so
			/// exactly 36 bytes are written with no prefix. ReadGuid relies on that fixed width.
			/// </summary>
			public void WriteGuid(Guid value)
			{
				byte[] bytes = Encoding.UTF8.GetBytes(Convert.ToString(value));
				this.WriteBytes(bytes);
			}

			/// <summary>
			/// Types with no case write nothing, matching the reader's default of returning null
			/// without consuming bytes. Convert maps a null value to 0, an empty string or
			/// DateTime.MinValue, depending on the case.
			/// </summary>
			public void WriteVariant(object value,BranoMex.DataAbstract.Schema.DataType dataType)
            {
                switch (dataType)
                {
                    case BranoMex.DataAbstract.Schema.DataType.AnsiString:
                    case BranoMex.DataAbstract.Schema.DataType.AnsiChar:
                    case BranoMex.DataAbstract.Schema.DataType.String:
                    case BranoMex.DataAbstract.Schema.DataType.Memo:
                    case BranoMex.DataAbstract.Schema.DataType.FixedChar:
                        this.WriteString(Convert.ToString(value));
                        break;
                    case BranoMex.DataAbstract.Schema.DataType.Char:
                    case BranoMex.DataAbstract.Schema.DataType.WChar:
                    case BranoMex.DataAbstract.Schema.DataType.WideString:
                    case BranoMex.DataAbstract.Schema.DataType.WideMemo:
                    case BranoMex.DataAbstract.Schema.DataType.FixedWideChar:
                        this.WriteWideString(Convert.ToString(value));
                        break;
                    case BranoMex.DataAbstract.Schema.DataType.DateTime:
                        // A TimeSpan becomes a DateTime with the same tick count. ToOADate treats
                        // values under one day as a time of day only, so 6 hours is written as
                        // 0.25.
                        if (value is TimeSpan)
                        {
                            this.WriteDateTime(new DateTime(((TimeSpan)value).Ticks));
                        }
                        else
                        {
                            this.WriteDateTime(Convert.ToDateTime(value));
                        }
                        break;
                    case BranoMex.DataAbstract.Schema.DataType.Double:
                    case BranoMex.DataAbstract.Schema.DataType.Float:
                        this.WriteDouble(Convert.ToDouble(value));
                        break;
                    case BranoMex.DataAbstract.Schema.DataType.Currency:
                        this.WriteCurrency(Convert.ToDecimal(value));
                        break;
                    case BranoMex.DataAbstract.Schema.DataType.Single:
                    case BranoMex.DataAbstract.Schema.DataType.SingleFloat:
                        this.WriteSingle(Convert.ToSingle(value));
                        break;
                    case BranoMex.DataAbstract.Schema.DataType.Integer:
                    case BranoMex.DataAbstract.Schema.DataType.AutoInc:
                    case BranoMex.DataAbstract.Schema.DataType.Word:
                        this.WriteInt32(Convert.ToInt32(value));
                        break;
                    case BranoMex.DataAbstract.Schema.DataType.UInt32:
                        // UInt32 keeps its 32-bit pattern, so values above Int32.MaxValue fit the
                        // Int32 payload.
                        this.WriteInt32(unchecked((int)Convert.ToUInt32(value)));
                        break;
                    case BranoMex.DataAbstract.Schema.DataType.Byte:
                        this.WriteByte(Convert.ToByte(value));
                        break;
                    case BranoMex.DataAbstract.Schema.DataType.SByte:
                    case BranoMex.DataAbstract.Schema.DataType.ShortInt:
                        this.WriteSByte(Convert.ToSByte(value));
                        break;
                    case BranoMex.DataAbstract.Schema.DataType.SmallInt:
                        this.WriteInt16(Convert.ToInt16(value));
                        break;
                    case BranoMex.DataAbstract.Schema.DataType.UInt16:
                        // UInt16 keeps its 16-bit pattern, so values above 32767 fit the Int16
                        // payload.
                        this.WriteInt16(unchecked((short)Convert.ToUInt16(value)));
                        break;
                    case BranoMex.DataAbstract.Schema.DataType.Int64:
                    case BranoMex.DataAbstract.Schema.DataType.Int32:
                    case BranoMex.DataAbstract.Schema.DataType.BigInt:
                    case BranoMex.DataAbstract.Schema.DataType.LargeInt:
                    case BranoMex.DataAbstract.Schema.DataType.LargeAutoInc:
                    case BranoMex.DataAbstract.Schema.DataType.Cardinal:
                    case BranoMex.DataAbstract.Schema.DataType.LargeUInt:
                    case BranoMex.DataAbstract.Schema.DataType.UInt64:
                        // Convert.ToInt64 throws OverflowException for unsigned values above
                        // Int64.MaxValue.
                        this.WriteInt64(Convert.ToInt64(value));
                        break;
                    case BranoMex.DataAbstract.Schema.DataType.Guid:
                        // Unboxes directly, so any value that is not a boxed Guid throws
                        // InvalidCastException.
                        this.WriteGuid((Guid)value);
                        break;
                    case BranoMex.DataAbstract.Schema.DataType.Xml:
                        // A string is stored as-is. Anything else must be an XmlNode, whose
                        // OuterXml text is written with the same prefixed encoding ReadXml
                        // expects.
                        if (value is string)
                            this.WriteString(Convert.ToString(value));
                        else 
                            this.WriteString(((XmlNode) value).OuterXml);
                        break;
                    case BranoMex.DataAbstract.Schema.DataType.Decimal:
                        this.WriteDecimal(Convert.ToDecimal(value));
                        break;
                    case BranoMex.DataAbstract.Schema.DataType.Boolean:
                        this.WriteBoolean(Convert.ToBoolean(value));
                        break;
                    case BranoMex.DataAbstract.Schema.DataType.Blob:
                        // A direct cast, so only a byte array, or null, which fails in WriteBlob,
                        // is accepted.
                        this.WriteBlob((byte[])value);
                        break;
                }
             }

			public void WriteSingle(float value)
			{
				this.fWriter.Write(value);
			}

			public void WriteSByte(sbyte value)
			{
				this.fWriter.Write(value);
			}

			/// <summary>
			/// Writes through this BinaryWriter share the stream position with the methods above.
			/// </summary>
			public BinaryWriter Writer
			{
				get
				{
					return this.fWriter;
				}
			}
		}
}
