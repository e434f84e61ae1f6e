using System;
using System.IO;

namespace BranoMex.SDK
{
  /// <summary>
  /// Base of the message formats that the server configuration offers (ServerMessage type) but
  /// whose serializer is not part of this build (SoapMessage, PostMessage, XmlRpcMessage): making
  /// one fails with NotSupportedException, so a configuration that asks for it stops the server's
  /// setup with that message.
  /// </summary>
  public abstract class UnavailableMessage : Message
  {
    private readonly string fFormatName;

    protected UnavailableMessage(string formatName)
    {
      fFormatName = formatName;
      throw NotAvailable();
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

    private Exception NotAvailable()
    {
      return new NotSupportedException(fFormatName + " messages are not available in this build; use the Bin or JSON message.");
    }
  }
}
