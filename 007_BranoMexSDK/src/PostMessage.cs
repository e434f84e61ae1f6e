using System;
using System.IO;

namespace BranoMex.SDK
{
  /// <summary>
  /// The POST (form fields) message format that the server configuration offers (ServerMessage type). Its
  /// serializer is not part of this build: making one fails with NotSupportedException, so a
  /// configuration that asks for it stops the server's setup with that message.
  /// </summary>
  public class PostMessage : Message
  {
    public PostMessage()
    {
      throw NotAvailable();
    }

    public override string DefaultDispatcherName
    {
      get { return "post"; }
    }

    public override IMessage Clone()
    {
      throw NotAvailable();
    }

    protected override void InitializeSerializer()
    {
      throw NotAvailable();
    }

    protected override void InternalWriteToStream(Stream stream)
    {
      throw NotAvailable();
    }

    protected override void InternalReadFromStream(Stream stream)
    {
      throw NotAvailable();
    }

    public override Exception ReadException()
    {
      throw NotAvailable();
    }

    public override void WriteException(Exception exception)
    {
      throw NotAvailable();
    }

    private static Exception NotAvailable()
    {
      return new NotSupportedException("POST (form fields) messages are not available in this build; use the Bin or JSON message.");
    }
  }
}
