/*
 * Exception for URL parsing errors, derived straight from Exception, with an optional inner cause.
 */
using System;

namespace BranoMex.SDK.Exceptions
{
	[Serializable]
	public class UrlParserException : Exception
	{
		public UrlParserException( string message)
			: base(message)
		{

		}

        public UrlParserException( string message, Exception innerException )
            : base( message, innerException )
        {

        }
	}

}
