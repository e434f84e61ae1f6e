using System;

namespace BranoMex.SDK
{
  /// <summary>
  /// The POST (form fields) message format that the server configuration offers (ServerMessage type); see
  /// UnavailableMessage.
  /// </summary>
  public class PostMessage : UnavailableMessage
  {
    public PostMessage() : base("POST (form fields)")
    {
    }

    public override string DefaultDispatcherName
    {
      get { return "post"; }
    }
  }
}
