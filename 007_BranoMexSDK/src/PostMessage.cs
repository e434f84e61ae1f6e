namespace BranoMex.SDK
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using BranoMex.SDK.Types;

  /// <summary>
  /// The POST message: a form body (application/x-www-form-urlencoded, UTF-8) as a plain HTML
  /// form or "curl -d" sends it to the dispatcher "post". The fields InterfaceName and MessageName
  /// name the service and the method, ClientID the session; each parameter is a field of its own
  /// (PostSerializer names the fields of structs and arrays). A form without MessageType is a
  /// request. The answer is a form of the same kind: MessageType=Response with the result and the
  /// out parameters, or MessageType=Exception with the exception's type in the field Exception
  /// and its text in Exception.Message.
  /// </summary>
  [MessageAttribute("post")]
  public class PostMessage : Message
  {
    private const string FIELD_MESSAGE_TYPE = "MessageType";
    private const string FIELD_INTERFACE_NAME = "InterfaceName";
    private const string FIELD_MESSAGE_NAME = "MessageName";
    private const string FIELD_CLIENT_ID = "ClientID";
    private const string FIELD_EXCEPTION = "Exception";

    public override string DefaultDispatcherName
    {
      get { return "post"; }
    }

    public override string ContentType
    {
      get { return "application/x-www-form-urlencoded"; }
    }

    public override IMessage Clone()
    {
      var message = new PostMessage();
      message.CloneFrom(this);
      return message;
    }

    protected override void InitializeSerializer()
    {
      _serializer = new PostSerializer();
    }

    private void IntInitializeMessage(string interfaceName, string messageName, MessageType messageType)
    {
      InitializeSerializer();
      InterfaceName = interfaceName;
      MessageName = messageName;
      MessageType = messageType;
    }

    public override void InitializeMessage(IChannel channel, string libraryName, string interfaceName, string messageName, MessageType messageType)
    {
      base.InitializeMessage(channel, libraryName, interfaceName, messageName, messageType);
      IntInitializeMessage(interfaceName, messageName, messageType);
    }

    public override void InitializeMessageEx(IChannel channel, MessageType messageType)
    {
      base.InitializeMessageEx(channel, messageType);
      IntInitializeMessage(null, null, messageType);
    }

    public override void InitializeEventMessage(IChannel channel, string libraryName, string interfaceName, string messageName)
    {
      base.InitializeEventMessage(channel, libraryName, interfaceName, messageName);
      IntInitializeMessage(interfaceName, messageName, MessageType.Event);
    }

    public override void InitializeExceptionMessage(IChannel channel, string libraryName, string interfaceName, string messageName, Exception exception)
    {
      base.InitializeExceptionMessage(channel, libraryName, interfaceName, messageName, exception);
      InterfaceName = interfaceName;
      MessageName = messageName;
      WriteException(exception);
    }

    /// <summary>
    /// Starts the message over as an exception. As in the Bin message, only a ServerException
    /// sends its own properties (as fields under Exception).
    /// </summary>
    public override void WriteException(Exception exception)
    {
      InitializeSerializer();
      MessageType = MessageType.Exception;
      var serializer = (PostSerializer)_serializer;
      serializer.WriteAnsiString(FIELD_EXCEPTION, TypeHelpers.GetTypeName(exception.GetType()));
      serializer.Enter(FIELD_EXCEPTION);
      serializer.WriteUtf8String("Message", GetExceptionMessage(exception));
      if (exception is ServerException)
        serializer.WriteObjectData(exception);
      serializer.Leave();
    }

    public override Exception ReadException()
    {
      var serializer = (PostSerializer)_serializer;
      var type = serializer.ReadAnsiString(FIELD_EXCEPTION);
      serializer.Enter(FIELD_EXCEPTION);
      try
      {
        var result = CreateException(type, serializer.ReadUtf8String("Message"));
        if (result is ServerException)
          serializer.ReadObjectData(result);
        return result;
      }
      finally
      {
        serializer.Leave();
      }
    }

    /// <summary>The header fields come first, then the values in the order they were written.</summary>
    protected override void InternalWriteToStream(Stream stream)
    {
      var fields = new List<KeyValuePair<string, string>>();
      if (MessageType != MessageType.Request)
        fields.Add(new KeyValuePair<string, string>(FIELD_MESSAGE_TYPE, MessageType.ToString()));
      if (!String.IsNullOrEmpty(InterfaceName))
        fields.Add(new KeyValuePair<string, string>(FIELD_INTERFACE_NAME, InterfaceName));
      if (!String.IsNullOrEmpty(MessageName))
        fields.Add(new KeyValuePair<string, string>(FIELD_MESSAGE_NAME, MessageName));
      if (ClientID != Guid.Empty)
        fields.Add(new KeyValuePair<string, string>(FIELD_CLIENT_ID, ClientID.ToString()));
      fields.AddRange(((PostSerializer)_serializer).Fields);
      PostSerializer.WriteFields(fields, stream);
    }

    protected override void InternalReadFromStream(Stream stream)
    {
      InitializeSerializer();
      var serializer = (PostSerializer)_serializer;
      serializer.ReadFromStream(stream);

      var type = serializer.ReadAnsiString(FIELD_MESSAGE_TYPE);
      MessageType messageType = MessageType.Request;
      if (!String.IsNullOrEmpty(type) && !(Enum.TryParse(type, true, out messageType) && Enum.IsDefined(typeof(MessageType), messageType)))
        throw new PostSerializationException(String.Format("Unknown message type '{0}'.", type));
      MessageType = messageType;
      InterfaceName = serializer.ReadAnsiString(FIELD_INTERFACE_NAME);
      MessageName = serializer.ReadAnsiString(FIELD_MESSAGE_NAME);
      ClientID = serializer.ReadNullableGuid(FIELD_CLIENT_ID) ?? Guid.Empty;

      if (MessageType == MessageType.Exception)
        ProcessException();
    }

    /// <summary>A form begins with a field name, made of the characters the names here use, and '='.</summary>
    public override bool Validate(string content)
    {
      var equals = content.IndexOf('=');
      if (equals <= 0)
        return false;
      for (int i = 0; i < equals; i++)
        if (!Char.IsLetterOrDigit(content[i]) && "_.%+-[]".IndexOf(content[i]) < 0)
          return false;
      return true;
    }
  }
}
