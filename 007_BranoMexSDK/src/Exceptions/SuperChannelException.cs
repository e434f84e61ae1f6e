using System;

namespace BranoMex.SDK.Exceptions
{
	/// <summary>
	/// This exception can be raised when the SuperChannel is responsible for transporting messages.
	/// </summary>
	public class SuperChannelException : Exception
	{
		/// <summary>
		/// Initializes a new instance of the SuperChannelException class.
		/// </summary>
		/// <param name="message">The exception message.</param>
		public SuperChannelException( string message )
			: base( message ) { }

		/// <summary>
		/// Initializes a new instance of the SuperChannelException class.
		/// </summary>
		/// <param name="message">The exception message.</param>
		/// <param name="innerException">The inner exception.</param>
		public SuperChannelException( string message, Exception innerException ) : base( message, innerException ) { }
	}
}
