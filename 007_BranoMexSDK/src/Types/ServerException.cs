using System;
using System.Runtime.Serialization;

namespace BranoMex.SDK.Types
{
	public class ServerException : Exception
	{
		#region Internals
		private bool _fromServer;
		private string _serverStackTrace;
		private string _originalExceptionClassName;
		#endregion
		#region Constructors
		/// <summary>
		/// Initializes a new instance of the ServerException class.
		/// </summary>
		public ServerException()
			: this( string.Empty, false )
		{ }

		/// <summary>
		/// Initializes a new instance of the ServerException class.
		/// </summary>
		public ServerException( string message )
			: this( message, false )
		{ }

		/// <summary>
		/// Initializes a new instance of the ServerException class.
		/// </summary>
		public ServerException( string message, bool fromServer )
			: base( message )
		{
			// Only this constructor can set the flag. Every shorter constructor passes false, so
			// only an exception built with true shows server details in ToString.
			_fromServer = fromServer;
		}

		/// <summary>
		/// Initializes a new instance of the ServerException class.
		/// </summary>
		public ServerException( string message, Exception innerException )
			: base( message, innerException )
		{
			_fromServer = false;
		}

		/// <summary>
		/// Reads only the base Exception state from info. The server flag, stack trace and class
		/// name are not restored, so FromServer is false afterwards.
		/// </summary>
		public ServerException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{
		}
		#endregion

		#region Properties

		/// <summary>
		/// Indicates whether the exception is generated from the server.
		/// </summary>
		[DontStream]
		public bool FromServer { get { return _fromServer; } }

		[DontStream]
		public string ServerStackTrace { get { return _serverStackTrace; } set { _serverStackTrace = value; } }

		[DontStream]
		public string OriginalExceptionClassName { get { return _originalExceptionClassName; } set { _originalExceptionClassName = value; } }
		#endregion

		#region Methods

		/// <summary>
		/// This method is reserved, and currently default implementation always returns zero.
		/// </summary>
		public virtual int GetAttributeCount()
		{
			return 0;
		}

		/// <summary>
		/// This method returns the name of the attribute at the specified index.
		/// </summary>
		public virtual string GetAttributeName( int index )
		{
			// The base class reports zero attributes, so no index is valid and null is returned
			// for any index.
			return null;
		}

		/// <summary>
		/// This method returns the value of the attribute at the specified index.
		/// </summary>
		public virtual string GetAttributeValue( int index )
		{
			return null;
		}

		/// <summary>
		/// This method returns a textual representation of the exception.
		/// </summary>
		public override string ToString()
		{
			string text = base.ToString();
			// Each extra is appended only for a server-side exception and only when its text is
			// non-empty. The class name comes before the stack trace.
			if (_fromServer && !string.IsNullOrEmpty( _originalExceptionClassName ))
				text = text +
				System.Environment.NewLine +
				"Original Exception Class: " + _originalExceptionClassName;
			if (_fromServer && !string.IsNullOrEmpty( _serverStackTrace ))
				text = text +
				System.Environment.NewLine +
				"Server StackTrace: " +
				System.Environment.NewLine +
				_serverStackTrace;
			return text;
		}
		#endregion
	}
}
