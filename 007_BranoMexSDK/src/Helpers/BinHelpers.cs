/*
 * Converts between .NET values and byte buffers. Most integer forms are little-endian, and Int32
 * also has a big-endian form. It also handles string encoding, hex text, copying and comparing
 * buffers, and date conversion. Writers either return a new array or fill an array the caller
 * passes in. Readers rebuild values lowest byte first, and some of them reject a buffer of the
 * wrong length. Ansi strings use one encoding, chosen once in the static constructor. Currency
 * goes over the wire as an OLE-scaled Int64, and dates as a double day count shifted by a fixed
 * tick offset.
 */
using System;
using System.Text;

namespace BranoMex.SDK.Helpers
{
	public static class BinHelpers
	{
		/// <summary>
		/// Byte widths of each encoded form; Currency and Double both take 8 bytes.
		/// </summary>
		public const Int32 SIZE_BYTE = 1;
		public const Int32 SIZE_INT16 = 2;
		public const Int32 SIZE_INT32 = 4;
		public const Int32 SIZE_INT64 = 8;
		public const Int32 SIZE_CURRENCY = 8;
		public const Int32 SIZE_GUID = 16;
		public const Int32 SIZE_DOUBLE = 8;

		public const Byte FLAG_OBJECT_UNASSIGNED = 0;
		public const Byte FLAG_OBJECT_ASSIGNED = 1;

		private const double DATE_DELTA = 693593;
		/// <summary>
		/// 86,400 seconds per day times 10,000,000 ticks per second.
		/// </summary>
		private const double TICKS_PER_DAY = 864e9;

		/// <summary>
		/// Cached once so DelphiDateToDateTime can clamp out-of-range results instead of letting
		/// the DateTime constructor throw.
		/// </summary>
		private static readonly long DATETIME_MIN_TICKS;
		private static readonly long DATETIME_MAX_TICKS;

		static private Encoding _DefaultStringEncoding;

		static BinHelpers()
		{
			DATETIME_MIN_TICKS = DateTime.MinValue.Ticks;
			DATETIME_MAX_TICKS = DateTime.MaxValue.Ticks;
			_DefaultStringEncoding = GetDefaultStringEncoding();
		}

		private static Encoding GetDefaultStringEncoding()
		{
			Encoding enc = System.Text.Encoding.Default;
			// A multi-byte default such as UTF-8 is replaced by ASCII, so Ansi strings keep one
			// byte per character.
			if (!enc.IsSingleByte)
				enc = System.Text.Encoding.ASCII;
			return enc;
		}

		static public Encoding DefaultStringEncoding
		{
			get
			{
				return _DefaultStringEncoding;
			}
			private set
			{
				_DefaultStringEncoding = value;
			}
		}


		/// <summary>
		/// Keeps only the low 16 bits, so 0x12345 becomes {0x45, 0x23}.
		/// </summary>
		public static byte[] Int16ToBuffer( int value )
		{
			byte[] buffer = new byte[2];
			buffer[0] = (byte)((value & 0x000000ff) >> 0);
			buffer[1] = (byte)((value & 0x0000ff00) >> 8);
			return buffer;
		}


		public static byte[] Int32ToBuffer( int value )
		{
			byte[] buffer = new byte[4];
			buffer[0] = (byte)((value & 0x000000ff) >> 0);
			buffer[1] = (byte)((value & 0x0000ff00) >> 8);
			buffer[2] = (byte)((value & 0x00ff0000) >> 16);
			buffer[3] = (byte)((value & 0xff000000) >> 24);
			return buffer;
		}

		/// <summary>
		/// Writes only the first four bytes; the buffer needs at least four, and any bytes after
		/// them are left untouched.
		/// </summary>
		public static void Int32ToBuffer( int value, byte[] buffer )
		{
			buffer[0] = (byte)((value & 0x000000ff) >> 0);
			buffer[1] = (byte)((value & 0x0000ff00) >> 8);
			buffer[2] = (byte)((value & 0x00ff0000) >> 16);
			buffer[3] = (byte)((value & 0xff000000) >> 24);
		}

		/// <summary>
		/// Most significant byte first: 0x01020304 becomes {0x01, 0x02, 0x03, 0x04}.
		/// </summary>
		public static void Int32ToBigEndianBuffer( int value, byte[] buffer )
		{
			buffer[3] = (byte)((value & 0x000000ff) >> 0);
			buffer[2] = (byte)((value & 0x0000ff00) >> 8);
			buffer[1] = (byte)((value & 0x00ff0000) >> 16);
			buffer[0] = (byte)((value & 0xff000000) >> 24);
		}


		public static byte[] Int64ToBuffer( long value )
		{
			byte[] buffer = new byte[8];
			buffer[0] = (byte)((value & 0x00000000000000ffL) >> 0);
			buffer[1] = (byte)((value & 0x000000000000ff00L) >> 8);
			buffer[2] = (byte)((value & 0x0000000000ff0000L) >> 16);
			buffer[3] = (byte)((value & 0x00000000ff000000L) >> 24);
			buffer[4] = (byte)((value & 0x000000ff00000000L) >> 32);
			buffer[5] = (byte)((value & 0x0000ff0000000000L) >> 40);
			buffer[6] = (byte)((value & 0x00ff000000000000L) >> 48);
			// The negative literal is the 0xFF00000000000000 mask written as a signed long; the
			// byte cast keeps just the top byte after the shift.
			buffer[7] = (byte)((value & -72057594037927936L) >> 56);
			return buffer;
		}

		public static byte[] CurrencyToBuffer( decimal value )
		{
			// ToOACurrency scales by 10,000, so 1.5m becomes 15000 and is then written as eight
			// little-endian bytes.
			return BinHelpers.Int64ToBuffer( Decimal.ToOACurrency( value ) );
		}

		public static byte[] AnsiStringToBuffer( string value )
		{
			return StringToBuffer( value, _DefaultStringEncoding );
		}

		/// <summary>
		/// UTF-16 little-endian at two bytes per character; GetBytes writes no byte-order mark.
		/// </summary>
		public static byte[] WideStringToBuffer( string value )
		{
			return StringToBuffer( value, Encoding.Unicode );
		}

		public static byte[] Utf8StringToBuffer( String value )
		{
			return StringToBuffer( value, Encoding.UTF8 );
		}

		public static byte[] StringToBuffer( string value, Encoding encoding )
		{
			return encoding.GetBytes( value );
		}


		public static int Int16FromBuffer( byte[] buffer )
		{
			if (buffer.Length != 2)
				throw new Exception( "Invalid buffer size passed to BinHelpers.Int16FromBuffer" );
			// No sign extension, so the result lies in 0..65535; {0xFF, 0xFF} gives 65535.
			return (int)buffer[0] + ((int)buffer[1] << 8);
		}

		public static int Int32FromBuffer( byte[] buffer )
		{
			// There is no length check, and only the first four bytes are read. The top byte fills
			// the sign bit, so {0, 0, 0, 0x80} gives int.MinValue.
			return (int)buffer[0] + ((int)buffer[1] << 8) + ((int)buffer[2] << 16) + ((int)buffer[3] << 24);
		}

		public static int Int32FromBuffer( byte[] buffer, int offset )
		{
			// The buffer must hold index offset + 3, or array indexing throws.
			return (int)buffer[offset] + ((int)buffer[offset + 1] << 8) + ((int)buffer[offset + 2] << 16) + ((int)buffer[offset + 3] << 24);
		}

		public static int Int32FromBigEndianBuffer( byte[] buffer )
		{
			if (buffer.Length != 4)
				throw new Exception( "Invalid buffer size passed to BinHelpers.Int32FromBuffer" );
			return (int)buffer[3] + ((int)buffer[2] << 8) + ((int)buffer[1] << 16) + ((int)buffer[0] << 24);
		}


		public static long Int64FromBuffer( byte[] buffer )
		{
			if (buffer.Length != 8)
				throw new Exception( "Invalid buffer size passed to BinHelpers.Int64FromBuffer" );
			return
				((long)buffer[0]) +
				((long)buffer[1] << 8) +
				((long)buffer[2] << 16) +
				((long)buffer[3] << 24) +
				((long)buffer[4] << 32) +
				((long)buffer[5] << 40) +
				((long)buffer[6] << 48) +
				((long)buffer[7] << 56);
		}

		public static decimal CurrencyFromBuffer( byte[] buffer )
		{
			// Reverses CurrencyToBuffer: 15000 read back becomes 1.5m. The buffer must be exactly
			// 8 bytes.
			return decimal.FromOACurrency( BinHelpers.Int64FromBuffer( buffer ) );
		}

		public static string AnsiStringFromBuffer( byte[] buffer )
		{
			return StringFromBuffer( buffer, _DefaultStringEncoding );
		}

		public static string WideStringFromBuffer( byte[] buffer )
		{
			return StringFromBuffer( buffer, Encoding.Unicode );
		}

		public static string Utf8StringFromBuffer( byte[] buffer )
		{
			return StringFromBuffer( buffer, Encoding.UTF8 );
		}

		public static string StringFromBuffer( byte[] buffer, Encoding encoding )
		{
			// Decodes the whole array, so any trailing padding bytes become characters.
			return encoding.GetString( buffer, 0, buffer.Length );
		}

		public static string HexStringFromBuffer( byte[] buffer )
		{
			// A null buffer is treated as empty and yields an empty string.
			var s = new StringBuilder( ( buffer == null ? 0 : buffer.Length ) * 2 );
			for (var i = 0; i < ( buffer == null ? 0 : buffer.Length ); i++)
			{
				var nibble = (uint)buffer[i] >> 4;
				// Branchless uppercase hex digit. For a nibble below 10, the arithmetic shift
				// gives all ones, the mask adds 0xFFFFFFF9 (which wraps to -7), and 55 + n - 7 =
				// 48 + n gives '0'..'9'. From 10 up the term is 0, so 55 + 10 = 65 gives 'A'. For
				// example, byte 0x3C gives "3C".
				s.Append( (char)( 55 + nibble + ( (uint)( (int)( nibble - 10 ) >> 31 ) & 0xFFFFFFF9u ) ) );

				nibble = (uint)buffer[i] & 0xf;
				s.Append( (char)( 55 + nibble + ( (uint)( (int)( nibble - 10 ) >> 31 ) & 0xFFFFFFF9u ) ) );
			}
			return s.ToString();
		}


		public static void CopyBuffer( byte[] source, byte[] destination, int sourceOffSet, int destinationOffset, int length )
		{
			// Copies one byte at a time, front to back; indexes past either array throw
			// IndexOutOfRangeException.
			for (int i = 0; i < length; i++)
				destination[destinationOffset + i] = source[sourceOffSet + i];
		}

		public static bool CompareBuffer( byte[] left, byte[] right )
		{
			// Two nulls count as equal; exactly one null counts as unequal.
			if (left == null || right == null)
				return left == null && right == null;

			if (left.Length != right.Length)
				return false;

			for (int i = 0; i < left.Length; i++)
				if (left[i] != right[i])
					return false;

			return true;
		}

		/// <summary>
		/// Converts a Delphi TDateTime to a .NET DateTime, given its binary value
		/// </summary>
		/// <param name="date"></param>
		/// <returns></returns>
		public static DateTime DelphiDateToDateTime( double date )
		{
			// Adds DATE_DELTA to the day count and converts to ticks, rounding to whole thousands
			// of ticks (100 µs). The fractional part of date becomes the time of day, so +0.5 adds
			// 432e9 ticks.
			long ticks = Convert.ToInt64( (DATE_DELTA + date) * TICKS_PER_DAY / 1000.0 ) * 1000L;

			// Values at or beyond either DateTime limit clamp to MinValue or MaxValue.
			if (ticks >= DATETIME_MAX_TICKS)
				return DateTime.MaxValue;
			else if (ticks <= DATETIME_MIN_TICKS)
				return DateTime.MinValue;
			else
				return new DateTime( ticks );
		}

		/// <summary>
		/// Converts a .NET DateTime to a Delphi TDateTime, given its binary value
		/// </summary>
		/// <param name="date"></param>
		/// <returns></returns>
		public static double DateTimeToDelphiDate( DateTime date )
		{
			// The subtracted constant equals DATE_DELTA × TICKS_PER_DAY, so this inverts
			// DelphiDateToDateTime apart from its rounding and clamping. DateTime.Kind is ignored.
			return (date.Ticks - 599264352000000000.0) / TICKS_PER_DAY;
		}

	}
}
