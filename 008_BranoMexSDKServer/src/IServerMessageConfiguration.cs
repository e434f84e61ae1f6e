namespace BranoMex.SDK.Server
{
  /// <summary>
  /// Message format, size limit and format-specific options of a server message.
  /// </summary>
  public interface IServerMessageConfiguration
  {
    ServerMessageType MessageType
    {
      get;
      set;
    }

    int MaxMessageSize
    {
      get;
      set;
    }

    bool JsonWrapResult
    {
      get;
      set;
    }

    /// <summary>
    /// Legacy property to set the SOAP equivalent of the server behaviour.
    /// </summary>
    SoapMode SoapMode
    {
      get;
      set;
    }
  }
}
