namespace BranoMex.SDK
{
  using System;
  using System.ComponentModel;
  using System.IO;
  using System.Text;
  using System.Text.RegularExpressions;
  using System.Xml;

  /// <summary>
  /// The XML-RPC message format (ServerMessage type XmlRpc): a request is a methodCall named
  /// "Interface.Method" (a QueryServiceInfo call "Interface." without a method) with its
  /// parameters in order, a response a methodResponse with its one value, an exception a
  /// methodResponse whose fault struct holds faultCode and faultString ("ExceptionType: message").
  /// XML-RPC parameters have no names, so they are read in the order they were written;
  /// XmlRpcSerializer writes the values. XML-RPC carries no events and no client ID.
  /// </summary>
  [MessageAttribute("xmlrpc")]
  public class XmlRpcMessage : Message
  {
    // The "application error" code of the common XML-RPC fault code list.
    private const int FAULT_CODE = -32500;

    private XmlDocument fDocument;
    private XmlElement fParams;
    private XmlRpcType fXmlRpcType;

    public override string DefaultDispatcherName
    {
      get { return "xmlrpc"; }
    }

    public override string ContentType
    {
      get { return "text/xml"; }
    }

    /// <summary>What the message holds on the wire: a call, a response or a fault.</summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public XmlRpcType XmlRpcType
    {
      get { return fXmlRpcType; }
    }

    public override IMessage Clone()
    {
      XmlRpcMessage message = new XmlRpcMessage();
      message.CloneFrom(this);
      return message;
    }

    protected override void InitializeSerializer()
    {
      _serializer = new XmlRpcSerializer(this, fParams);
    }

    protected override void CheckForOutputParameters()
    {
      throw new XmlRpcSerializationException("XmlRpcMessage. Var and Out parameters are not supported: an XML-RPC response carries a single value.");
    }

    public override bool Validate(string content)
    {
      return content.Contains("<methodCall") || content.Contains("<methodResponse");
    }

    private XmlElement NewDocument(string rootName)
    {
      fDocument = new XmlDocument();
      fDocument.AppendChild(fDocument.CreateXmlDeclaration("1.0", null, null));
      return XmlRpcSerializer.Add(fDocument, rootName);
    }

    private void IntInitializeMessage(string interfaceName, string messageName, MessageType messageType)
    {
      switch (messageType)
      {
        case MessageType.Request:
          fXmlRpcType = XmlRpcType.Request;
          break;
        case MessageType.QueryServiceInfo:
          fXmlRpcType = XmlRpcType.QueryServiceInfo;
          messageName = String.Empty;
          break;
        case MessageType.Response:
          fXmlRpcType = XmlRpcType.Response;
          break;
        default:
          throw new XmlRpcSerializationException("XML-RPC carries no " + messageType + " messages.");
      }

      XmlElement root;
      if (fXmlRpcType == XmlRpcType.Response)
        root = NewDocument("methodResponse");
      else
      {
        // As in JsonMessage, the "Default" interface is not named in the method name.
        root = NewDocument("methodCall");
        bool qualified = !String.IsNullOrEmpty(interfaceName) && interfaceName != "Default";
        XmlRpcSerializer.Add(root, "methodName", qualified ? interfaceName + "." + messageName : messageName);
      }
      fParams = XmlRpcSerializer.Add(root, "params");
      InterfaceName = interfaceName;
      MessageName = messageName;
      MessageType = messageType;
      InitializeSerializer();
    }

    public override void InitializeMessage(IChannel channel, string libraryName, string interfaceName, string messageName, MessageType messageType)
    {
      base.InitializeMessage(channel, libraryName, interfaceName, messageName, messageType);
      IntInitializeMessage(interfaceName, messageName, messageType);
    }

    public override void InitializeMessageEx(IChannel channel, MessageType messageType)
    {
      base.InitializeMessageEx(channel, messageType);
      IntInitializeMessage(String.Empty, String.Empty, messageType);
    }

    public override void InitializeEventMessage(IChannel channel, string libraryName, string interfaceName, string messageName)
    {
      base.InitializeEventMessage(channel, libraryName, interfaceName, messageName);
      IntInitializeMessage(interfaceName, messageName, MessageType.Event);
    }

    public override void InitializeExceptionMessage(IChannel channel, string libraryName, string interfaceName, string messageName, Exception exception)
    {
      base.InitializeExceptionMessage(channel, libraryName, interfaceName, messageName, exception);
      WriteException(exception);
    }

    private static void AddMember(XmlElement structElement, string name, string type, string text)
    {
      var member = XmlRpcSerializer.Add(structElement, "member");
      XmlRpcSerializer.Add(member, "name", name);
      XmlRpcSerializer.Add(XmlRpcSerializer.Add(member, "value"), type, text);
    }

    /// <summary>
    /// Replaces the message with a fault. The fault struct may hold only faultCode and
    /// faultString, so the exception's type leads the faultString.
    /// </summary>
    public override void WriteException(Exception exception)
    {
      var fault = XmlRpcSerializer.Add(NewDocument("methodResponse"), "fault");
      var faultStruct = XmlRpcSerializer.Add(XmlRpcSerializer.Add(fault, "value"), "struct");
      AddMember(faultStruct, "faultCode", "int", FAULT_CODE.ToString(System.Globalization.CultureInfo.InvariantCulture));
      AddMember(faultStruct, "faultString", "string", TypeHelpers.GetTypeName(exception.GetType()) + ": " + GetExceptionMessage(exception));
      fParams = null;
      fXmlRpcType = XmlRpcType.FaultResponse;
      MessageType = MessageType.Exception;
      InitializeSerializer();
    }

    /// <summary>
    /// A faultString that begins with a type name and a colon names the exception's type; any
    /// other faultString is the message of a ServerException.
    /// </summary>
    public override Exception ReadException()
    {
      var node = fDocument.SelectSingleNode("/methodResponse/fault/value/struct/member[name='faultString']/value");
      var text = node == null ? null : node.InnerText;
      var match = text == null ? null : Regex.Match(text, @"^([A-Za-z_][\w.`]*):\s?(.*)$", RegexOptions.Singleline);
      if (match == null || !match.Success)
        return CreateException(null, text);
      return CreateException(match.Groups[1].Value, match.Groups[2].Value);
    }

    protected override void InternalWriteToStream(Stream stream)
    {
      var settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), NewLineHandling = NewLineHandling.Entitize };
      using (var writer = XmlWriter.Create(stream, settings))
        fDocument.Save(writer);
    }

    protected override void InternalReadFromStream(Stream stream)
    {
      fDocument = new XmlDocument { PreserveWhitespace = true };
      fDocument.Load(stream);
      var root = fDocument.DocumentElement;
      fParams = XmlRpcSerializer.Element(root, "params");
      InitializeSerializer();
      switch (root.LocalName)
      {
        case "methodCall":
          var methodName = XmlRpcSerializer.Element(root, "methodName");
          if (methodName == null)
            throw new XmlRpcSerializationException("The XML-RPC methodCall has no methodName.");
          // As in JsonMessage, the first dot ends the interface name; a name without one calls
          // the "Default" interface.
          InterfaceName = "Default";
          MessageName = methodName.InnerText.Trim();
          int dot = MessageName.IndexOf('.');
          if (dot >= 0)
          {
            InterfaceName = MessageName.Substring(0, dot);
            MessageName = MessageName.Substring(dot + 1);
          }
          fXmlRpcType = MessageName.Length == 0 ? XmlRpcType.QueryServiceInfo : XmlRpcType.Request;
          MessageType = MessageName.Length == 0 ? MessageType.QueryServiceInfo : MessageType.Request;
          break;
        case "methodResponse":
          if (XmlRpcSerializer.Element(root, "fault") != null)
          {
            fXmlRpcType = XmlRpcType.FaultResponse;
            MessageType = MessageType.Exception;
            ProcessException();
          }
          fXmlRpcType = XmlRpcType.Response;
          MessageType = MessageType.Response;
          break;
        default:
          throw new XmlRpcSerializationException("Not an XML-RPC message: <" + root.LocalName + ">.");
      }
    }
  }
}
