namespace BranoMex.SDK
{
  /// <summary>
  /// How a SOAP message is laid out; the ServerMessage element's soapMode setting.
  /// </summary>
  public enum SoapMode
  {
    Auto,
    DocumentLiteral,
  }
}
