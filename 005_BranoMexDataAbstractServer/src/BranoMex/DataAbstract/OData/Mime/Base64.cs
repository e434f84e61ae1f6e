using System.Text;

namespace BranoMex.DataAbstract.OData.Mime
{
	static class Base64
	{
		/// <summary>
		/// Decodes Base64 encoded string to original value (bytes).
		/// </summary>
		public static byte[] Decode(string base64Encoded)
		{
			// Throws ArgumentNullException on null and FormatException on malformed base64.
			return System.Convert.FromBase64String(base64Encoded);
		}

		/// <summary>
		/// Decodes Base64 encoded string to original value (string).
		/// </summary>
		public static string Decode(string base64Encoded, Encoding encoding)
		{
			if(base64Encoded == null)
			{
				throw new System.ArgumentNullException("base64Encoded");
			}
			if(encoding == null)
			{
				throw new System.ArgumentNullException("encoding");
			}

			// Bytes are turned into text with the caller's encoding, so the wrong encoding gives
			// wrong text without an error.
			byte[] bDec = Decode(base64Encoded);
			return encoding.GetString(bDec);
		}
	}
}
