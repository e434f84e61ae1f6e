using System;

namespace BranoMex.SDK
{
  /// <summary>
  /// The SOAP message format that the server configuration offers (ServerMessage type); see
  /// UnavailableMessage.
  /// </summary>
  public class SoapMessage : UnavailableMessage
  {
    public SoapMessage() : base("SOAP")
    {
    }

    public SoapMode SoapMode { get; set; }

    public override string DefaultDispatcherName
    {
      get { return "soap"; }
    }
  }
}
