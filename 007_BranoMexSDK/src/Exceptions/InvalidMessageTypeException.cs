/*
 * Server exception; the one-argument constructor sets fromServer to false, while the two-argument
 * one forwards both values.
 */
namespace BranoMex.SDK.Exceptions
{
  [Remotable]
  public class InvalidMessageTypeException : Types.ServerException
  {
    public InvalidMessageTypeException(string message)
      : this(message, false)
    {
    }

    public InvalidMessageTypeException(string message, bool fromServer)
      : base(message, fromServer)
    {
    }
  }
}
