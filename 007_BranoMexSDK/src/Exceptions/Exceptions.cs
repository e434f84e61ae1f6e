/*
 * Two exception types: one formats its message from arguments with String.Format, and the other is
 * a remotable subclass of ServiceUnknownMethodException that passes a fromServer flag through.
 */
using System;

namespace BranoMex.SDK.Exceptions
{
  public class DynamicRequestException : Exception
  {
    public DynamicRequestException(string message)
      : base(message)
    {
    }

    public DynamicRequestException(string message, params object[] arguments)
      : base(String.Format(message, arguments))
    {
    }
  }

  [Remotable]
  public class EROUnknownServiceMethod : ServiceUnknownMethodException
  {
    public EROUnknownServiceMethod(string message, bool fromServer) : base(message, fromServer)
    {
    }
  }
}
