/*
 * Converts between a string dictionary and the length-prefixed TXT record layout, where each entry
 * is one length byte followed by that many bytes of "key=value" or a bare key. The two static
 * helpers are independent of each other. Encoding takes string values, while decoding yields raw
 * byte values, so binary values are kept as bytes.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Collections.Generic;
using mDNSImports;
using BranoMex.SDK.Helpers;

namespace BranoMex.SDK.ZeroConf
{
	internal class NetService : DNSService
	{
		public static byte[] DataFromTxtRecordDictionary(IDictionary<string, string> dictionary)
		{
			IList<byte[]> list = new List<byte[]>(16);
			int totalLength = 0;
			if (dictionary != null)
			{
				foreach (KeyValuePair<string, string> pair in dictionary)
				{
					string key = pair.Key;
					string value = pair.Value;
					string item = value == null ? key : key + "=" + value;
					byte[] data = BinHelpers.Utf8StringToBuffer(item);
					totalLength += data.Length;
					list.Add(data);
				}
			}
			// Each entry gets one extra byte for its length prefix. For example, {a:"1", b:null}
			// gives "a=1" (3 bytes) and "b" (1 byte), so 4 + 2 = 6 bytes: 3,'a','=','1',1,'b'. A
			// null or empty dictionary gives an empty array.
			byte[] result = new byte[totalLength + list.Count];
			int offset = 0;
			foreach (byte[] data in list)
			{
				int dataLength = data.Length;
				result[offset++] = (byte)dataLength;
				Array.Copy(data, 0, result, offset, dataLength);
				offset += dataLength;
			}
			return result;
		}

		public static IDictionary<string, byte[]> DictionaryFromTxtRecordData(byte[] txtRecord)
		{
			Dictionary<string, byte[]> dictionary = new Dictionary<string, byte[]>();
			for (int i = 0; i < txtRecord.Length; i++)
			{
				byte entryLength = txtRecord[i];
				// An entry whose declared length runs past the end of the buffer ends parsing, and
				// the entries read before it are kept.
				if (entryLength > txtRecord.Length - i - 1)
					break;
				byte[] buffer = new byte[entryLength];
				byte separatorIndex = 0;
				byte separator = (byte)'=';
				for (int j = 0; j < entryLength; j++)
				{
					buffer[j] = txtRecord[i + 1 + j];
					// The first '=' in the entry is the one that splits key from value.
					if (buffer[j] == separator && separatorIndex == 0 && buffer[0] != separator)
						separatorIndex = (byte)j;
				}
				byte[] bytes = null;
				string key;
				// An entry with no '=', or one that starts with '=', becomes a whole-entry key
				// with a null value.
				if (separatorIndex > 0)
				{
					key = Encoding.UTF8.GetString(buffer, 0, separatorIndex);
					byte valueLength = (byte)(entryLength - (separatorIndex + 1));
					bytes = new byte[valueLength];
					for (int j = 0; j < valueLength; j++)
						bytes[j] = buffer[separatorIndex + 1 + j];
				}
				else
				{
					key = Encoding.UTF8.GetString(buffer);
				}
				// When a key appears more than once, the first occurrence wins.
				if (!dictionary.ContainsKey(key))
					dictionary.Add(key, bytes);
				// Skips the entry body, and the loop's own i++ then steps past the length byte to
				// the next prefix; for "a=1" at index 0, i goes to 3 and then to 4.
				i += entryLength;
			}
			return dictionary;
		}
	}
}
