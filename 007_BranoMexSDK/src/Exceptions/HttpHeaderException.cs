/*
 * Exception with only a caller-supplied message, passed unchanged to the base class.
 */
using System;

namespace BranoMex.SDK.Exceptions
{
  [Serializable]
  public class HttpHeaderException : Exception
	{
    public HttpHeaderException(string message) : base(message)
    {
    }
	}
}
