using System;
using System.Runtime.InteropServices;
using System.Text;

namespace BranoMex.SDK.ZeroConf
{
	internal static class UTF8Marshaler
	{
		/// <summary>
		/// Reads a zero-terminated UTF-8 string handed out by native code; null for a null pointer.
		/// </summary>
		public static string GetNativeUTF8String(IntPtr pointer)
		{
			if (pointer == IntPtr.Zero)
				return null;
			int length = 0;
			while (Marshal.ReadByte(pointer, length) != 0)
				length++;
			byte[] data = new byte[length];
			Marshal.Copy(pointer, data, 0, length);
			return Encoding.UTF8.GetString(data);
		}
	}
}
