/*
 * Converts values between their text form and typed objects. Two overloads parse a string into the
 * type named by a SimpleDataType or a schema DataType, and a third turns a typed value back into a
 * string for a schema DataType. Decimal and floating-point values use the invariant number format
 * in both directions, blobs and byte arrays travel as Base64, and date-times go through
 * DateTimeConverter. A null input yields null in every overload.
 */
using System;
using BranoMex.SDK;
using BranoMex.SDK.Server;

namespace BranoMex.DataAbstract.Server
{
	internal static class SimpleTypeConverter
	{
		public static object ConvertType(string value, SimpleDataType type)
		{
			// Parse errors surface as the framework's exceptions. Integers are parsed with the
			// current culture, while Decimal and Double use invariant info, so "1.5" reads as 1.5
			// under any culture.
			if (value == null)
				return null;
			
			switch (type)
			{
				case SimpleDataType.Decimal:
					return Decimal.Parse(value, System.Globalization.NumberFormatInfo.InvariantInfo);
				case SimpleDataType.DateTime:
					return DateTimeConverter.ConvertToDateTime(value);
				case SimpleDataType.Double:
					return Double.Parse(value, System.Globalization.NumberFormatInfo.InvariantInfo);
				case SimpleDataType.Guid:
					return new Guid(value);
				case SimpleDataType.Int64:
					return Int64.Parse(value);
				case SimpleDataType.Integer:
					return Int32.Parse(value);
				case SimpleDataType.Boolean:
					return bool.Parse(value);
				case SimpleDataType.ByteArray:
					return Convert.FromBase64String(value);
				default:
					// Unlisted simple types are returned as the original text.
					return value;
			}
		}

		public static object ConvertType(string value, Schema.DataType type)
		{
			if (value == null)
				return null;

			switch (type)
			{
				case Schema.DataType.AutoInc:
					return int.Parse(value);

				case Schema.DataType.Boolean:
					return bool.Parse(value);

				case Schema.DataType.Byte:
					return byte.Parse(value);

				case Schema.DataType.Cardinal:
					return uint.Parse(value);

				case Schema.DataType.Currency:
					return decimal.Parse(value, System.Globalization.NumberFormatInfo.InvariantInfo);

				case Schema.DataType.DateTime:
					return DateTimeConverter.ConvertToDateTime(value);

				case Schema.DataType.Decimal:
					return decimal.Parse(value, System.Globalization.NumberFormatInfo.InvariantInfo);

				case Schema.DataType.Float:
					return Double.Parse(value, System.Globalization.NumberFormatInfo.InvariantInfo);

				case Schema.DataType.Guid:
					return new Guid(value);

				case Schema.DataType.Integer:
					return Int32.Parse(value);

				case Schema.DataType.LargeAutoInc:
					return Int64.Parse(value);

				case Schema.DataType.LargeInt:
					return Int64.Parse(value);

				case Schema.DataType.LargeUInt:
					return UInt64.Parse(value);

				case Schema.DataType.ShortInt:
					return sbyte.Parse(value);

				case Schema.DataType.SingleFloat:
					return float.Parse(value, System.Globalization.NumberFormatInfo.InvariantInfo);

				case Schema.DataType.SmallInt:
					return Int16.Parse(value);

				case Schema.DataType.Blob:
					return Convert.FromBase64String(value);

				case Schema.DataType.String:
				case Schema.DataType.Memo:
				case Schema.DataType.WideString:
				case Schema.DataType.WideMemo:
				case Schema.DataType.FixedChar:
				case Schema.DataType.FixedWideChar:
					return value;

				case Schema.DataType.Word:
					return ushort.Parse(value);

				// The XML text is parsed into a document, and its root element is returned rather
				// than the document itself.
				case Schema.DataType.Xml:
					var doc = new System.Xml.XmlDocument();
					doc.LoadXml(value);
					return doc.DocumentElement;

				default:
					// Unlisted schema types give null, unlike the SimpleDataType overload, which
					// returns the text.
					return null;
			}
		}

		public static string ConvertType(object value, Schema.DataType type)
		{
			if (value == null)
				return null;

			// A database null is treated like a missing value and yields null rather than an empty
			// string.
			if (value == System.DBNull.Value)
				return null;

			switch (type)
			{
				case Schema.DataType.AutoInc:
				case Schema.DataType.Integer:
				case Schema.DataType.LargeInt:
				case Schema.DataType.Boolean:
				case Schema.DataType.LargeAutoInc:
				case Schema.DataType.Byte:
				case Schema.DataType.ShortInt:
				case Schema.DataType.Word:
				case Schema.DataType.SmallInt:
				case Schema.DataType.Cardinal:
				case Schema.DataType.LargeUInt:
				case Schema.DataType.Guid:
					return value.ToString();

				case Schema.DataType.Blob:
					return Convert.ToBase64String(value as Byte[]);

				case Schema.DataType.Currency:
				case Schema.DataType.Decimal:
					// Currency and Decimal values are converted to decimal first, so any numeric
					// input is accepted. For example, 2.50m becomes "2.50" with a period whatever
					// the culture.
					decimal dec = Convert.ToDecimal(value);
					return dec.ToString(System.Globalization.NumberFormatInfo.InvariantInfo);

				case Schema.DataType.DateTime:
					return DateTimeConverter.ConvertToString((DateTime)value);

				case Schema.DataType.Float:
				case Schema.DataType.SingleFloat:
					// Single-precision values are widened to double before formatting, so both
					// float types share one invariant text form.
					double dbl = Convert.ToDouble(value);
					return dbl.ToString(System.Globalization.NumberFormatInfo.InvariantInfo);

				case Schema.DataType.String:
				case Schema.DataType.Memo:
				case Schema.DataType.WideString:
				case Schema.DataType.WideMemo:
				case Schema.DataType.FixedChar:
				case Schema.DataType.FixedWideChar:
					return Convert.ToString(value);

				case Schema.DataType.Xml:
					// Values that are not an XmlNode give null here.
					return (value as System.Xml.XmlNode)?.OuterXml;

				default:
					return value.ToString();
			}
		}
	}
}
