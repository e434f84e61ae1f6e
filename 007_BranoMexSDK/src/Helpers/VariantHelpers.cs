namespace BranoMex.SDK.Helpers
{
    using System;
    using System.IO;
    using System.Text;

    public static class VariantHelpers
    {
        /// <summary>The streaming format a RODL data type name stands for.</summary>
        public static StreamingFormat GetStreamingFormat(string dataTypeName)
        {
            // Null maps to Default by way of the empty string. Matching ignores case, so
            // "WideString" and "widestring" give the same format.
            switch ((dataTypeName ?? String.Empty).ToLowerInvariant())
            {
                case "ansistring": return StreamingFormat.AnsiString;
                case "widestring": return StreamingFormat.WideString;
                case "utf8string": return StreamingFormat.Utf8String;
                // Nullable currency and decimal stream the same way as their plain forms.
                case "currency":
                case "nullablecurrency": return StreamingFormat.Currency;
                case "decimal":
                case "nullabledecimal": return StreamingFormat.Decimal;
                case "variant": return StreamingFormat.Variant;
                default: return StreamingFormat.Default;
            }
        }

        /// <summary>True for the values a Variant can carry (simple values, binaries and arrays of them).</summary>
        public static bool IsValueSupportedAsVariant(object value)
        {
            if (value == null || value is DBNull || value is string || value is DateTime || value is Guid || value is decimal
                || value is bool || value is byte[] || value is Stream)
                return true;
            // An array qualifies only when every item does, checked recursively; nested arrays
            // work and an empty array is accepted.
            var array = value as Array;
            if (array != null)
            {
                foreach (var item in array)
                    if (!IsValueSupportedAsVariant(item))
                        return false;
                return true;
            }
            return value is int || value is long || value is double || value is float || value is short || value is byte;
        }

        /// <summary>As above; with allowComplexTypes the values (and array items) may also be complex types.</summary>
        public static bool IsValueSupportedAsVariant(object value, bool allowComplexTypes)
        {
            // Complex values are accepted only here. The one-argument overload, used for
            // non-arrays and whenever complex types are off, rejects them.
            if (allowComplexTypes && value is BranoMex.SDK.Types.ComplexType)
                return true;
            var array = value as Array;
            if (array == null || !allowComplexTypes)
                return IsValueSupportedAsVariant(value);
            // Items recurse with complex types still allowed, so arrays of complex values, or
            // arrays of such arrays, qualify.
            foreach (var item in array)
                if (!IsValueSupportedAsVariant(item, true))
                    return false;
            return true;
        }

        public static object ReadVariantFromStream(Stream stream)
        {
            return new BinSerializer(stream, Encoding.UTF8).ReadVariant(null);
        }

        public static void WriteVariantToStream(object value, Stream stream)
        {
            new BinSerializer(stream, Encoding.UTF8).WriteVariant(null, value);
        }
    }

    public static class HttpHelpers
    {
        /// <summary>
        /// Reads user name and password from an HTTP "Authorization: Basic ..." value; both come
        /// back null when the value holds no basic credentials.
        /// </summary>
        public static void DecodeBasicAuthCredentials(string authorization, out string userName, out string password)
        {
            userName = null;
            password = null;
            // The scheme test ignores case; the six characters of "Basic " are cut off before
            // decoding.
            if (String.IsNullOrEmpty(authorization) || !authorization.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
                return;
            string decoded;
            try
            {
                decoded = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6).Trim()));
            }
            catch (FormatException)
            {
                return;
            }
            // Only the first colon splits, so "ann:a:b" gives user "ann" and password "a:b".
            int colon = decoded.IndexOf(':');
            if (colon < 0)
                return;
            userName = decoded.Substring(0, colon);
            password = decoded.Substring(colon + 1);
        }
    }
}

namespace BranoMex.SDK
{
    using System;
    using System.Globalization;

    /// <summary>Date-times as text: ISO 8601 with milliseconds, read back in any form DateTime accepts.</summary>
    public static class DateTimeConverter
    {
        private const string FORMAT = "yyyy-MM-dd'T'HH:mm:ss.fff";

        public static string ConvertToString(DateTime value)
        {
            // The format has no zone part, so UTC and local values with the same clock time give
            // the same text.
            return value.ToString(FORMAT, CultureInfo.InvariantCulture);
        }

        public static DateTime ConvertToDateTime(string value)
        {
            DateTime result;
            // The exact format is tried first. Other text goes to DateTime.Parse, which throws if
            // it cannot read it; RoundtripKind takes the Kind from a trailing "Z" or offset.
            if (DateTime.TryParseExact(value, FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
                return result;
            return DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }
    }
}
