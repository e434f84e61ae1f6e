/*
 * Exception whose message is the given text followed by whatever RestOfStreamToAnsiString returns
 * for the stream.
 */
using System;
using System.IO;
using BranoMex.SDK.Helpers;

namespace BranoMex.SDK.Exceptions
{
  [Remotable]
  public class InvalidStreamException : Exception
	{
    public InvalidStreamException(string message, Stream stream) : base(message + stream.RestOfStreamToAnsiString())
    {
    }
	}
}
