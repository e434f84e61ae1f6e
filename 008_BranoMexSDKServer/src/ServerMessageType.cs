/*
 * Message formats a server can use, including a custom one.
 */
namespace BranoMex.SDK.Server
{
  public enum ServerMessageType
  {
    Bin,
    SOAP,
    POST,
    JSON,
    XmlRpc,
    Custom,
  }
}
