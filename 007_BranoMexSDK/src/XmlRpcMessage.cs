using System;

namespace BranoMex.SDK
{
  /// <summary>
  /// The XML-RPC message format that the server configuration offers (ServerMessage type); see
  /// UnavailableMessage.
  /// </summary>
  public class XmlRpcMessage : UnavailableMessage
  {
    public XmlRpcMessage() : base("XML-RPC")
    {
    }

    public override string DefaultDispatcherName
    {
      get { return "xmlrpc"; }
    }
  }
}
