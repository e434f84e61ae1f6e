/*
 * Exception for a closed connection with a fixed or prefixed message; only the bool constructor
 * sets Timeout, so every other constructor leaves it false.
 */
using System;

namespace BranoMex.SDK.Exceptions
{
  [Serializable]
  public class ConnectionClosedException : Exception
	{
    private readonly bool fTimeout;

    public ConnectionClosedException()
      : base("Connection was closed.")
    {
    }

    /// <summary>
    /// True gives "Timeout executing operation"; false gives the parameterless constructor's text.
    /// </summary>
    public ConnectionClosedException(bool timeout)
      : base(!timeout ? "Connection was closed." : "Timeout executing operation")
    {
      fTimeout = timeout;
    }

    /// <summary>
    /// For example, "reset" yields "Connection was closed; reset".
    /// </summary>
    public ConnectionClosedException(string message)
      : base(string.Concat("Connection was closed; ", message))
    {
    }

    public ConnectionClosedException(Exception innerException)
      : base("Connection was closed.", innerException)
    {
    }


    public bool Timeout
    {
      get { return fTimeout; }
    }
  }
}
