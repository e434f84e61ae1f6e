/*
 * Server exception for a busy service instance; the parameterless constructor uses a fixed retry
 * message, and constructors without fromServer pass false.
 */
namespace BranoMex.SDK.Exceptions
{
  [Remotable]
  public class InstanceBusyException : Types.ServerException
  {
    private const string MESSAGE = "The service instance is busy. Please try again later.";

    public InstanceBusyException()
      : this(MESSAGE)
    {
    }

    public InstanceBusyException(string message)
      : this(message, false)
    {
    }

    public InstanceBusyException(string message, bool fromServer)
      : base(message, fromServer)
    {
    }
  }
}
