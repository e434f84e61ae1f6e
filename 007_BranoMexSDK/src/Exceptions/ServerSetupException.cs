using System;

using BranoMex.SDK.Types;

namespace BranoMex.SDK.Exceptions
{
	/// <summary>
	/// This exception does not correspond to the similar Delphi BranoMex SDK exception
	/// however this SDK uses it as a base class for all exceptions that the server can raise
	/// during connection negotiation due to misconfiguration.
	/// </summary>
	[Remotable]
	public class ServerSetupException : ServerException
	{
		/// <summary>
		/// Initializes a new instance of the ServerSetupException class.
		/// </summary>
		/// <param name="message">The exception message.</param>
		public ServerSetupException( string message )
			: this( message, false )
		{ }

		/// <summary>
		/// Initializes a new instance of the ServerSetupException class.
		/// </summary>
		/// <param name="message">The exception message.</param>
		/// <param name="innerException">The inner exception.</param>
		public ServerSetupException( string message, Exception innerException )
			: base( message, innerException )
		{
		}
		/// <summary>
		/// Only this constructor can mark the exception as coming from the server. The message-only
		/// and inner-exception constructors leave the flag false, and subclasses such as
		/// ServiceUnknownMethodException chain here.
		/// </summary>
		public ServerSetupException( string message, bool fromServer )
			: base( message, fromServer )
		{ }

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the ServerSetupException class using serialized data.
		/// </summary>
		public ServerSetupException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{

		}
		#endregion
	}
}
