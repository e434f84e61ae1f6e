namespace BranoMex.DataAbstract
{
  using System;
  using System.Runtime.Serialization;
  using System.Xml;
  using BranoMex.SDK;
  using BranoMex.SDK.Types;

  /// <summary>
  /// Base of the Data Abstract errors. It can travel from server to client, so FromServer tells
  /// which side raised it.
  /// </summary>
  [Remotable]
  public class DAException : ServerException
  {
    public DAException(string message) : base(message) { }
    public DAException(string message, params object[] parameters) : base(string.Format(message, parameters)) { }
    public DAException(string message, Exception innerException) : base(message, innerException) { }
    public DAException(string message, bool fromServer) : base(message, fromServer) { }
    public DAException(SerializationInfo info, StreamingContext context) : base(info, context) { }
  }

  /// <summary>
  /// A request could not be sent or its answer not understood.
  /// </summary>
  [Remotable]
  public class DACommunicationException : DAException
  {
    public DACommunicationException(string message) : base(message) { }
    public DACommunicationException(string message, Exception innerException) : base(message, innerException) { }
    public DACommunicationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
  }

  /// <summary>
  /// The schema lacks or contradicts what an operation needs.
  /// </summary>
  [Remotable]
  public class DASchemaException : DAException
  {
    public DASchemaException(string message) : base(message) { }
    public DASchemaException(string message, params object[] parameters) : base(message, parameters) { }
    public DASchemaException(SerializationInfo info, StreamingContext context) : base(info, context) { }
  }

  /// <summary>
  /// Some changes were refused by the server; Changes holds them with their messages.
  /// </summary>
  public class DAUpdatesFailedException : DAException
  {
    private readonly DeltaChange[] fChanges;

    public DAUpdatesFailedException(string message, DeltaChange[] changes) : base(message)
    {
      fChanges = changes;
    }

    [BranoMex.SDK.DontStream]
    public DeltaChange[] Changes
    {
      get { return fChanges; }
    }
  }
}

namespace BranoMex.DataAbstract.Expressions
{
  using System;
  using System.Xml;

  /// <summary>
  /// A dynamic where expression in XML form could not be read.
  /// </summary>
  public class DAWhereParseXmlException : DAException
  {
    public DAWhereParseXmlException(string message) : base(message) { }
    public DAWhereParseXmlException(string message, string nodeName, XmlNodeType nodeType)
      : base(message, nodeName, nodeType) { }
    public DAWhereParseXmlException(string message, Exception innerException) : base(message, innerException) { }
  }

  /// <summary>
  /// A dynamic where expression in JSON form could not be read.
  /// </summary>
  public class DAWhereParseJsonException : DAException
  {
    public DAWhereParseJsonException(string message) : base(message) { }
    public DAWhereParseJsonException(string message, Exception innerException) : base(message, innerException) { }
  }
}
