namespace BranoMex.SDK.Server
{
  /// <summary>
  /// Channel type, port and channel-specific options for the server.
  /// </summary>
  public interface IServerChannelConfiguration
  {
    /// <summary>
    /// The type of server channel to drive this server.
    /// </summary>
    ServerChannelType ChannelType
    {
      get;
      set;
    }

    /// <summary>
    /// The listening port to bind to.
    /// </summary>
    int Port
    {
      get;
      set;
    }

    /// <summary>
    /// Legacy accessor to set the ZeroConf setup.
    /// </summary>
    bool EnableZeroConf
    {
      get;
      set;
    }

    /// <summary>
    /// Legacy accessor to the CORS option.
    /// </summary>
    bool SendCORSHeader
    {
      get;
      set;
    }

    /// <summary>
    /// Legacy accessor to NamedPipe server information.
    /// </summary>
    string NamedPipeServer
    {
      get;
      set;
    }

    /// <summary>
    /// Legacy accessor to NamedPipe path information.
    /// </summary>
    string NamedPipePath
    {
      get;
      set;
    }
  }
}
