/*
 * An exception that carries a numeric code alongside its message, readable through the Code
 * property.
 */
using System;
using System.Net.Sockets;

namespace BranoMex.SDK.ZeroConfClient
{
	public class ZeroConfException : Exception
	{
		private int fCode;

		public ZeroConfException(string message, int code)
			: base(message)
		{
			fCode = code;
		}
		public int Code
		{
			get { return fCode; }
		}
	}
}
