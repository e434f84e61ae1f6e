/*
 * Plain exception for serializer errors, with no fromServer flag and an optional wrapped cause.
 */
using System;

namespace BranoMex.SDK.Exceptions
{
	public class SerializerException : Exception
	{
		public SerializerException( string message )
			: base( message ) { }

		public SerializerException( string message, Exception innerException )
			: base( message, innerException ) { }
	}
}
