/*
 * An exception type derived from DAException that adds no state of its own; each constructor
 * passes its arguments unchanged to the matching base constructor.
 */
namespace BranoMex.DataAbstract.Linq {
	using System;
	using System.Runtime.Serialization;
	using BranoMex.SDK;

	[Remotable]
	public class LinqException : DAException {
		/// <summary>
		/// Deserialization constructor, used when the exception is rebuilt from a
		/// SerializationInfo.
		/// </summary>
		public LinqException(SerializationInfo info, StreamingContext context) : base(info, context) { }
		public LinqException(string message) : base(message) { }
		public LinqException(string message, bool fromServer) : base(message, fromServer) { }
		public LinqException(string message, Exception innerException) : base(message, innerException) { }
		public LinqException(string message, params object[] parameters) : base(message, parameters) { }
	}
}
