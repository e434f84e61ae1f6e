namespace BranoMex.SDK.Server
{
  /// <summary>
  /// Binds a message format to a path of a server channel: a request on "/bin" is read with the
  /// dispatcher named "bin".
  /// </summary>
  public class MessageDispatcher
  {
    public MessageDispatcher(string name, IMessage message)
    {
      Name = name;
      Message = message;
      Enabled = true;
    }

    public string Name { get; set; }
    public IMessage Message { get; set; }
    public bool Enabled { get; set; }
  }
}
