namespace BranoMex.SDK
{
  using System;
  using System.ComponentModel;
  using System.IO;
  using System.Text;
  using System.Xml;

  using BranoMex.SDK.Exceptions;
  using BranoMex.SDK.Types;

  /// <summary>
  /// The SOAP 1.1 message (ServerMessage type SOAP): an Envelope whose Body holds the call as an
  /// element named after the method, in the namespace "urn:" + service, with one child element a
  /// parameter; the reply is named by the invoker ("SumResponse"), an exception travels as a Fault
  /// (faultcode, faultstring, and the exception's type and data in detail). The client ID, and the
  /// kind of message where it is no request, response or fault, go in the Header. SoapMode Auto
  /// writes RPC/encoded, DocumentLiteral document/literal wrapped; either layout is read.
  /// </summary>
  [MessageAttribute("soap")]
  public class SoapMessage : Message
  {
    internal const string SOAP_ENV_NS = "http://schemas.xmlsoap.org/soap/envelope/";
    internal const string SOAP_ENC_NS = "http://schemas.xmlsoap.org/soap/encoding/";
    internal const string XSI_NS = "http://www.w3.org/2001/XMLSchema-instance";
    private const string XSD_NS = "http://www.w3.org/2001/XMLSchema";
    private const string XMLNS_NS = "http://www.w3.org/2000/xmlns/";
    private const string HEADER_NS = "urn:BranoMex.SDK";
    private const string SERVICE_NS = "urn:";
    internal const string METHOD_PREFIX = "NS1";

    private SoapMode fSoapMode;
    private XmlDocument fDocument;
    private XmlElement fBody;
    private XmlElement fCurrentElement;

    public SoapMessage()
      : base()
    {
    }

    [DefaultValue(SoapMode.Auto)]
    [Category("Message")]
    public SoapMode SoapMode
    {
      get { return fSoapMode; }
      set { fSoapMode = value; }
    }

    public override string DefaultDispatcherName
    {
      get { return "soap"; }
    }

    public override string ContentType
    {
      get { return "text/xml; charset=utf-8"; }
    }

    internal XmlDocument Document
    {
      get { return fDocument; }
    }

    /// <summary>The element the serializer writes into and reads from: the method element, a struct or array in it, or the fault's exception.</summary>
    internal XmlElement CurrentElement
    {
      get { return fCurrentElement; }
      set { fCurrentElement = value; }
    }

    internal static void SetAttribute(XmlElement element, string prefix, string localName, string namespaceUri, string value)
    {
      var attribute = element.OwnerDocument.CreateAttribute(prefix, localName, namespaceUri);
      attribute.Value = value;
      element.SetAttributeNode(attribute);
    }

    private static XmlElement FindChild(XmlElement parent, string localName, string namespaceUri)
    {
      for (var node = parent.FirstChild; node != null; node = node.NextSibling)
        if (node.NodeType == XmlNodeType.Element && node.LocalName == localName && (namespaceUri == null || node.NamespaceURI == namespaceUri))
          return (XmlElement)node;
      return null;
    }

    private static XmlElement FirstElement(XmlElement parent)
    {
      for (var node = parent.FirstChild; node != null; node = node.NextSibling)
        if (node.NodeType == XmlNodeType.Element)
          return (XmlElement)node;
      return null;
    }

    public override IMessage Clone()
    {
      var message = new SoapMessage();
      message.CloneFrom(this);
      return message;
    }

    protected override void CloneFrom(Message message)
    {
      base.CloneFrom(message);
      fSoapMode = ((SoapMessage)message).fSoapMode;
    }

    protected override void InitializeSerializer()
    {
      _serializer = new SoapSerializer(this);
    }

    /// <summary>A new document holding an empty Body, with the prefixes the values' types use declared once.</summary>
    private void CreateEnvelope()
    {
      fDocument = new XmlDocument();
      var envelope = fDocument.CreateElement("SOAP-ENV", "Envelope", SOAP_ENV_NS);
      fDocument.AppendChild(envelope);
      SetAttribute(envelope, "xmlns", "SOAP-ENV", XMLNS_NS, SOAP_ENV_NS);
      SetAttribute(envelope, "xmlns", "SOAP-ENC", XMLNS_NS, SOAP_ENC_NS);
      SetAttribute(envelope, "xmlns", "xsd", XMLNS_NS, XSD_NS);
      SetAttribute(envelope, "xmlns", "xsi", XMLNS_NS, XSI_NS);
      fBody = fDocument.CreateElement("SOAP-ENV", "Body", SOAP_ENV_NS);
      envelope.AppendChild(fBody);
    }

    private void IntInitializeMessage(string interfaceName, string messageName, MessageType messageType)
    {
      InterfaceName = interfaceName;
      MessageName = messageName;
      MessageType = messageType;
      CreateEnvelope();
      // Polls and other calls without a method name are named after their kind.
      fCurrentElement = fDocument.CreateElement(METHOD_PREFIX, String.IsNullOrEmpty(messageName) ? messageType.ToString() : messageName, SERVICE_NS + interfaceName);
      if (fSoapMode == SoapMode.Auto)
        SetAttribute(fCurrentElement, "SOAP-ENV", "encodingStyle", SOAP_ENV_NS, SOAP_ENC_NS);
      fBody.AppendChild(fCurrentElement);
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
      InterfaceName = interfaceName;
      MessageName = messageName;
      WriteException(exception);
    }

    /// <summary>Over HTTP the call names its SOAPAction, "urn:Service#Method".</summary>
    public override void InitializeRequest(IRequest request)
    {
      var httpRequest = request as IHttpRequest;
      if (httpRequest != null)
        httpRequest.Header["SOAPAction"] = "\"" + SERVICE_NS + InterfaceName + "#" + MessageName + "\"";
    }

    /// <summary>
    /// A Fault from the server: faultstring is the message; detail holds an element named after
    /// the exception's type, with the fields of a ServerException in it.
    /// </summary>
    public override void WriteException(Exception exception)
    {
      MessageType = MessageType.Exception;
      CreateEnvelope();
      var fault = fDocument.CreateElement("SOAP-ENV", "Fault", SOAP_ENV_NS);
      fBody.AppendChild(fault);
      fault.AppendChild(fDocument.CreateElement("faultcode")).InnerText = "SOAP-ENV:Server";
      fault.AppendChild(fDocument.CreateElement("faultstring")).InnerText = GetExceptionMessage(exception);
      var detail = fault.AppendChild(fDocument.CreateElement("detail"));
      fCurrentElement = fDocument.CreateElement(METHOD_PREFIX, TypeHelpers.GetTypeName(exception.GetType()), SERVICE_NS + InterfaceName);
      detail.AppendChild(fCurrentElement);
      InitializeSerializer();
      if (exception is ServerException)
        _serializer.WriteObjectData(exception);
    }

    public override Exception ReadException()
    {
      var fault = fCurrentElement;
      var faultString = FindChild(fault, "faultstring", null);
      var message = faultString == null ? null : faultString.InnerText;
      var detail = FindChild(fault, "detail", null);
      var data = detail == null ? null : FirstElement(detail);
      if (data == null)
        return CreateException(null, message);

      var result = CreateException(data.LocalName, message);
      if (result is ServerException)
      {
        // The serializer reads from the current element, so it points at the exception's
        // element while the fields are read.
        try
        {
          fCurrentElement = data;
          _serializer.ReadObjectData(result);
        }
        finally
        {
          fCurrentElement = fault;
        }
      }
      return result;
    }

    protected override void InternalWriteToStream(Stream stream)
    {
      // The Header is made anew on every write, from the client ID and message type as they are now.
      var envelope = fDocument.DocumentElement;
      var header = FindChild(envelope, "Header", SOAP_ENV_NS);
      if (header != null)
        envelope.RemoveChild(header);

      var typed = MessageType == MessageType.Event || MessageType == MessageType.QueryServiceInfo || MessageType == MessageType.Poll || MessageType == MessageType.PollResponse;
      if (ClientID != Guid.Empty || typed)
      {
        header = fDocument.CreateElement("SOAP-ENV", "Header", SOAP_ENV_NS);
        if (ClientID != Guid.Empty)
          header.AppendChild(fDocument.CreateElement("ClientID", HEADER_NS)).InnerText = ClientID.ToString("B").ToUpperInvariant();
        if (typed)
          header.AppendChild(fDocument.CreateElement("MessageType", HEADER_NS)).InnerText = MessageType.ToString();
        envelope.InsertBefore(header, fBody);
      }

      // Line breaks in values are written as character references, so they read back unchanged.
      var settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), NewLineHandling = NewLineHandling.Entitize };
      using (var writer = XmlWriter.Create(stream, settings))
        fDocument.Save(writer);
    }

    /// <summary>
    /// A Fault is raised as its exception. Without a MessageType header, a method element whose
    /// name ends in "Response" is a response (the SOAP RPC convention), any other a request.
    /// </summary>
    protected override void InternalReadFromStream(Stream stream)
    {
      fDocument = new XmlDocument { PreserveWhitespace = true };
      fDocument.Load(stream);

      var envelope = fDocument.DocumentElement;
      if (envelope == null || envelope.LocalName != "Envelope" || envelope.NamespaceURI != SOAP_ENV_NS)
        throw new SoapException("The message is no SOAP 1.1 Envelope.");
      fBody = FindChild(envelope, "Body", SOAP_ENV_NS);
      fCurrentElement = fBody == null ? null : FirstElement(fBody);
      if (fCurrentElement == null)
        throw new SoapException("The SOAP Envelope carries no Body content.");
      InitializeSerializer();

      MessageType? headerType = null;
      var header = FindChild(envelope, "Header", SOAP_ENV_NS);
      if (header != null)
      {
        var clientId = FindChild(header, "ClientID", HEADER_NS);
        if (clientId != null)
          ClientID = new Guid(clientId.InnerText);
        var messageType = FindChild(header, "MessageType", HEADER_NS);
        if (messageType != null)
          headerType = (MessageType)Enum.Parse(typeof(MessageType), messageType.InnerText);
      }

      if (fCurrentElement.LocalName == "Fault" && fCurrentElement.NamespaceURI == SOAP_ENV_NS)
      {
        MessageType = MessageType.Exception;
        ProcessException();
      }

      var ns = fCurrentElement.NamespaceURI;
      InterfaceName = ns.StartsWith(SERVICE_NS, StringComparison.Ordinal) ? ns.Substring(SERVICE_NS.Length) : ns;
      MessageName = fCurrentElement.LocalName;
      MessageType = headerType ?? (MessageName.EndsWith("Response", StringComparison.Ordinal) ? MessageType.Response : MessageType.Request);
    }

    public override bool Validate(string content)
    {
      return content.IndexOf("Envelope", StringComparison.Ordinal) >= 0;
    }
  }
}
