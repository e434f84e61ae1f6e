/*
 * Turns remoting messages into JSON-RPC style documents and reads them back, holding the whole
 * document as a tree in fRootObject and a cursor, fCurrentObject, that points at the node the
 * serializer reads from or writes into. Reading goes through InternalReadFromStream. It parses the
 * full stream, detects the sender's version from "jsonrpc", normalizes "id" to a string, and sorts
 * the message by its "type" code, "method", "error" or "result" key. Writing starts with one of
 * the Initialize methods, which builds a fresh root through InitializeJsonSerializer and places
 * the cursor. InternalWriteToStream then adds "type" and "id" and emits UTF-8 text. Exceptions are
 * written as an "error" object that nests "roexception" (or "meta") with a type name and field
 * data, and ReadException parses that same shape back.
 */
namespace BranoMex.SDK
{
  using System;
  using System.Drawing;
  using System.Globalization;
  using System.IO;
  using System.Text;
  using System.Threading;
  using System.ComponentModel;

  using BranoMex.SDK;
  using BranoMex.SDK.Types;
  using BranoMex.SDK.Helpers;
  using BranoMex.SDK.Json;
  using BranoMex.SDK.Exceptions;
 
  [ToolboxBitmap(typeof(Message), "Glyphs.JsonMessage.bmp")]
  [MessageAttribute("json")]
  public class JsonMessage : Message
  {
    /// <summary>
    /// Default for ExtendedExceptionClass, which is written into the "name" key of the extended
    /// exception payload.
    /// </summary>
    private const string DEFAULT_EXTENDED_EXCEPTION_CLASS_NAME = "ROJSONException";
    /// <summary>
    /// Name written into "name" for version 1.1 errors that are not sent in extended form.
    /// </summary>
    private const string JSON_RPC_ERROR_NAME = "JsonRPCError";

    /// <summary>
    /// Numeric codes carried in the root "type" key. Request, Response and Exception have no code
    /// and are told apart by the "method", "result" and "error" keys instead.
    /// </summary>
    private const int MESSAGE_TYPE_EVENT = 2;
    private const int MESSAGE_TYPE_QUERYSERVICEINFO = 4;
    private const int MESSAGE_TYPE_POLL = 128;
    private const int MESSAGE_TYPE_POLLRESPONSE = 129;

    /// <summary>
    /// Version detected from the last document read. Replies and exceptions are written in this
    /// version so they match the sender, while fVersion governs messages this side starts.
    /// </summary>
    private JsonVersion fActualVersion;

    /// <summary>
    /// Holds the whole document; fCurrentObject below is a cursor into it that is moved as the
    /// message is read or built.
    /// </summary>
    private JsonObject fRootObject;
    private JsonBaseObject fCurrentObject;
    private bool hasData;

    /// <summary>
    /// Shared by all instances. It starts at -1, so the first generated id is 0, and Interlocked
    /// keeps concurrent requests from getting the same value.
    /// </summary>
    private static int g_RequestID = -1;
    private static int GenerateID()
    {
      return Interlocked.Increment(ref g_RequestID);
    }

    public JsonMessage()
      : base()
    {
      fSendExtendedException = false;
      fIncludeTypeName = false;
      fIncludeMessageVersion = true;
      fVersion = JsonVersion.version_1_1;
      fExtendedExceptionClass = DEFAULT_EXTENDED_EXCEPTION_CLASS_NAME;
      fIndexedParametersSupport = false;
    }

    private string fId;
    [Browsable(false)]
    public string Id
    {
      get
      {
        return fId;
      }
      set
      {
        fId = value;
      }
    }

    private bool fIndent;
    [DefaultValue(false)]
    [Category("Message")]
    public bool Indent
    {
      get
      {
        return fIndent;
      }
      set
      {
        fIndent = value;
      }
    }
    private bool fParamsAsArray;
    [DefaultValue(false)]
    [Category("Message")]
    public bool ParamsAsArray
    {
      get
      {
        return fParamsAsArray;
      }
      set
      {
        fParamsAsArray = value;
      }
    }
    private bool fWrapResult;
    [DefaultValue(false)]
    [Category("Message")]
    public bool WrapResult
    {
      get
      {
        return fWrapResult;
      }
      set
      {
        fWrapResult = value;
      }
    }
    /// <summary>
    /// When set, reading parses the incoming id as a Guid into ClientID, and writing replaces the
    /// id with ClientID in braced "B" format.
    /// </summary>
    private bool fSessionIdAsId;
    [Category("Message")]
    [DefaultValue(false)]
    public bool SessionIdAsId
    {
      get { return fSessionIdAsId; }
      set { fSessionIdAsId = value; }
    }
    private bool fIncludeTypeName;
    [Category("Message")]
    [DefaultValue(false)]
    public bool IncludeTypeName
    {
      get { return fIncludeTypeName; }
      set { fIncludeTypeName = value; }
    }
    /// <summary>
    /// Only used for roots that are not version 2.0, where it adds "version": "1.1".
    /// </summary>
    private bool fIncludeMessageVersion;
    [Browsable(false)]
    public bool IncludeMessageVersion
    {
      get { return fIncludeMessageVersion; }
      set { fIncludeMessageVersion = value; }
    }

    private JsonVersion fVersion;
    [Category("Message")]
    [DefaultValue(JsonVersion.version_1_1)]
    public JsonVersion Version
    {
      get { return fVersion; }
      set { fVersion = value; }
    }

    private bool fSendExtendedException;
    [DefaultValue(false)]
    [Category("Message")]
    public bool SendExtendedException
    {
      get { return fSendExtendedException; }
      set { fSendExtendedException = value; }
    }

    private string fExtendedExceptionClass;
    [DefaultValue(DEFAULT_EXTENDED_EXCEPTION_CLASS_NAME)]
    [Category("Message")]
    public string ExtendedExceptionClass
    {
      get { return fExtendedExceptionClass; }
      set { fExtendedExceptionClass = value; }
    }
    private bool fIndexedParametersSupport;
    [DefaultValue(false)]
    [Category("Message")]
    public bool IndexedParametersSupport
    {
      get { return fIndexedParametersSupport; }
      set { fIndexedParametersSupport = value; }
    }

    /// <summary>
    /// Remapping of positional parameter names happens only when IndexedParametersSupport is on.
    /// </summary>
    protected override bool CanRemapParameters()
    {
      return fIndexedParametersSupport;
    }

    /// <summary>
    /// Renames positional keys of a named "params" object to the expected names. With parameters
    /// ["a","b"] and params {"0":5,"b":7}, "a" is missing, so key "0" is found, "a":5 is added and
    /// "0" removed; "b" already exists and is left alone. Array params are not touched.
    /// </summary>
    protected override void RemapParameters(string[] parameters)
    {
      JsonBaseObject paramsObject = JsonSerializer.GetJsonNodeByKey<JsonBaseObject>(fRootObject, "params");
      if (paramsObject?.Type == JsonObjectType.Object)
      {
        JsonObject p = paramsObject as JsonObject;
        for (int i = 0; i < parameters?.Length; i++)
        {
          if (p.IndexOfTextKey(parameters[i]) == -1)
          {
            int index = p.IndexOfTextKey(i.ToString());
            if (index != -1)
            {
              p.AddTextItem(parameters[i], p.GetValue(index));
              p.RemoveAt(index);
            }
          }
        }
      }
    }

    /// <summary>
    /// Var and out parameters are rejected unless WrapResult is set, because only then is a
    /// "result" object prepared to hold several values.
    /// </summary>
    protected override void CheckForOutputParameters()
    {
      if (!fWrapResult)
        throw new SerializerException("JsonMessage. Var and Out parameters are supported only when WrapResult is set.");
    }

    public override string DefaultDispatcherName
    {
      get
      {
        return "json";
      }
    }

    public override string ContentType
    {
      get
      {
        return "application/json; charset=utf-8";
      }
    }

    public JsonObject RootObject
    {
      get { return fRootObject; }
    }

    public JsonBaseObject CurrentObject
    {
      get { return fCurrentObject; }
      set { fCurrentObject = value; }
    }

    public bool ContainsData
    {
      get { return hasData; }
      set { hasData = value; }
    }

    /// <summary>
    /// Copies only configuration. The parsed tree, Id and detected version are not assigned here,
    /// so the clone starts without message content.
    /// </summary>
    public override IMessage Clone()
    {
      JsonMessage message = new JsonMessage();

      message.CloneFrom(this);

      message.fIncludeTypeName = fIncludeTypeName;
      message.fIncludeMessageVersion = fIncludeMessageVersion;
      message.fSessionIdAsId = fSessionIdAsId;
      message.fSendExtendedException = fSendExtendedException;
      message.fExtendedExceptionClass = fExtendedExceptionClass;
      message.fIndent = Indent;
      message.fParamsAsArray = ParamsAsArray;
      message.fWrapResult = WrapResult;
      message.fVersion = fVersion;
      message.fIndexedParametersSupport = fIndexedParametersSupport;

      return message;
    }

    /// <summary>
    /// A non-empty "message" replaces the fallback text. Type and field data are looked up under
    /// "roexception" first and then "meta". Without a type, a generic exception is created; with a
    /// type but no data, only that type is created. When data exists, the cursor is pointed at it
    /// while ReadObjectData fills the exception's fields, and the finally block restores the cursor
    /// even if reading throws.
    /// </summary>
    private Exception InternalReadException(JsonBaseObject root, string exceptionMessage)
    {
      string message = JsonSerializer.GetJsonNodeByKey<JsonString>(root, "message").Value;
      if (!String.IsNullOrEmpty(message))
        exceptionMessage = message;

      JsonObject roxException = JsonSerializer.GetJsonNodeByKey<JsonObject>(root, "roexception");
      if (roxException == null)
        roxException = JsonSerializer.GetJsonNodeByKey<JsonObject>(root, "meta");

      if (roxException == null)
        return CreateException(null, exceptionMessage);

      String type = JsonSerializer.GetJsonNodeByKey<JsonString>(roxException, "type").Value;
      if (String.IsNullOrEmpty(type))
        return CreateException(null, exceptionMessage);

      JsonBaseObject data = JsonSerializer.GetJsonNodeByKey<JsonObject>(roxException, "data");
      if (data == null)
        return CreateException(type, exceptionMessage);

      var oldCurrentObject = fCurrentObject;
      try
      {
        fCurrentObject = data;
        var result = CreateException(type, exceptionMessage);
        _serializer.ReadObjectData(result);
        return result;
      }
      finally
      {
        fCurrentObject = oldCurrentObject;
      }
    }

    /// <summary>
    /// Anything other than a JSON object yields a generic "Unknown exception". For version 2.0 the
    /// detail is nested under error.data, as WriteException produces it; otherwise, or when data is
    /// absent, the error object itself is parsed.
    /// </summary>
    public override Exception ReadException()
    {
      if (fCurrentObject?.Type != JsonObjectType.Object)
        return CreateException(null, "Unknown exception");

      String exceptionMessage = JsonSerializer.GetJsonNodeByKey<JsonString>(fCurrentObject, "message").Value;

      JsonObject dataObj;
      if (fActualVersion == JsonVersion.version_2_0)
      {
        dataObj = JsonSerializer.GetJsonNodeByKey<JsonObject>(fCurrentObject, "data");
        if (dataObj != null)
          return InternalReadException(dataObj, exceptionMessage);
      }

      return InternalReadException(fCurrentObject, exceptionMessage);
    }

    protected override void InitializeSerializer()
    {
      _serializer = new JsonSerializer(this);
    }

    protected override void InternalReadFromStream(System.IO.Stream stream)
    {
      InitializeSerializer();

      fRootObject = new JsonObject();
      fCurrentObject = fRootObject;

      // Byte-order marks are honored, so a BOM-marked non-UTF-8 stream still decodes. The whole
      // stream is read into memory before tokenizing.
      TextReader textReader = new StreamReader(stream, Encoding.UTF8, true);
      JsonTokenizer tokenizer = new JsonTokenizer(textReader.ReadToEnd());

      hasData = false;
      fCurrentObject.Deserialize(tokenizer);

      // Determine Sender's Version
      //
      fActualVersion = JsonVersion.version_1_1;
      // Version 2.0 is recognized only when "jsonrpc" is the exact string "2.0"; anything else is
      // treated as 1.1.
      JsonBaseObject jsonRpcVersion = JsonSerializer.GetJsonNodeByKey<JsonBaseObject>(fRootObject, "jsonrpc");
      if ((jsonRpcVersion?.Type == JsonObjectType.String) && (((JsonString)jsonRpcVersion).Value == "2.0"))
        fActualVersion = JsonVersion.version_2_0;

      // The id is normalized to a string. Numbers use invariant formatting, so 1.5 becomes "1.5"
      // regardless of culture, and ids of other JSON types become null.
      JsonBaseObject idObj = JsonSerializer.GetJsonNodeByKey<JsonBaseObject>(fRootObject, "id");
      if (idObj == null)
        fId = null;

      else if (idObj.Type == JsonObjectType.String)
        fId = ((JsonString)idObj).Value;

      else if (idObj.Type == JsonObjectType.Number)
      {
        JsonNumber n = (JsonNumber)idObj;
        if (n.Value is decimal)
          fId = n.AsDecimal.ToString(NumberFormatInfo.InvariantInfo);
        else
          fId = n.AsDouble.ToString(NumberFormatInfo.InvariantInfo);
      }
      else
        fId = null;

      // new Guid throws a FormatException if the id is not a GUID string.
      if (fSessionIdAsId && (fId != null))
        ClientID = new Guid(fId);

      // A "type" key marks Event, Poll, PollResponse or QueryServiceInfo. decimal.ToByte throws
      // for values outside 0–255, and an unknown code throws a SerializerException in
      // CodeToMessageType.
      JsonNumber typeNode = JsonSerializer.GetJsonNodeByKey<JsonNumber>(fRootObject, "type");
      if (typeNode != null)
      {
        base.MessageType = CodeToMessageType(decimal.ToByte(typeNode.AsDecimal));
        // Poll data lives in "params" and the others in "result". A missing node becomes an empty
        // object, so later reads do not start from null.
        fCurrentObject = JsonSerializer.GetJsonNodeByKey<JsonObject>(fRootObject, MessageType == MessageType.Poll ? "params" :  "result") ?? new JsonObject();

        // The interface name sits at the root for QueryServiceInfo but inside "result" for events,
        // matching where IntInitializeMessage writes them.
        if (MessageType == MessageType.QueryServiceInfo)
          InterfaceName = JsonSerializer.GetJsonNodeByKey<JsonString>(fRootObject, "InterfaceName").Value;
        else if (MessageType == MessageType.Event)
        {
          InterfaceName = JsonSerializer.GetJsonNodeByKey<JsonString>(fCurrentObject, "InterfaceName").Value;
          MessageName = JsonSerializer.GetJsonNodeByKey<JsonString>(fCurrentObject, "MessageName").Value;
        }
      }
      else
      {
        JsonString methodNode = JsonSerializer.GetJsonNodeByKey<JsonString>(fRootObject, "method");
        if (methodNode != null)
        {
          MessageType = MessageType.Request;

          InterfaceName = "Default";
          MessageName = methodNode.Value;
          // Only the first dot splits the name: "Calc.Sum" gives interface "Calc" and message
          // "Sum", "A.B.C" gives "A" and "B.C", and a name with no dot keeps "Default".
          if (MessageName.IndexOf('.') >= 0)
          {
            InterfaceName = MessageName.Substring(0, MessageName.IndexOf('.'));
            MessageName = MessageName.Substring(InterfaceName.Length + 1);
          }

          // The cursor is null here if the request has no "params" key.
          fCurrentObject = JsonSerializer.GetJsonNodeByKey<JsonBaseObject>(fRootObject, "params");
        }
        else
        {
          JsonBaseObject error = JsonSerializer.GetJsonNodeByKey<JsonBaseObject>(fRootObject, "error");
          if (error != null)
          {
            MessageType = MessageType.Exception;
            fCurrentObject = error;
            ProcessException();
          }
          else
          {
            // Neither "type", "method" nor "error" is present, so the document is taken as a plain
            // response.
            fCurrentObject = JsonSerializer.GetJsonNodeByKey<JsonBaseObject>(fRootObject, "result") ?? new JsonObject();
            MessageType = MessageType.Response;
          }
        }
      }
    }

    /// <summary>
    /// Messages this side starts (Request, QueryServiceInfo, Poll) use the configured version,
    /// while replies use the version detected from the incoming message. The method name is
    /// prefixed with the interface unless it is "Default", the reverse of the split done on
    /// reading.
    /// </summary>
    internal void IntInitializeMessage(IChannel channel, string libraryName,
      string interfaceName, string messageName, MessageType messageType)
    {
      string methodName = messageName;
      if (!String.IsNullOrEmpty(interfaceName) && (interfaceName != "Default"))
        methodName = interfaceName + "." + methodName;

      if ((messageType == MessageType.Request) || (messageType == MessageType.QueryServiceInfo) || (messageType == MessageType.Poll))
        InitializeJsonSerializer(this.fVersion);
      else
        InitializeJsonSerializer(fActualVersion);

      hasData = false;

      // Nothing is added for exceptions, because WriteException rebuilds the root.
      if (messageType == MessageType.Exception)
      { }
      else if (messageType == MessageType.QueryServiceInfo)
        RootObject.AddTextItem("InterfaceName", new JsonString(interfaceName));

      else if (messageType == MessageType.Response || messageType == MessageType.PollResponse || messageType == MessageType.Event)
      {
        // With WrapResult, results go into a "result" object. Events also record their interface
        // and message names there, where InternalReadFromStream looks for them.
        if (fWrapResult)
        {
          fCurrentObject = new JsonObject();
          this.RootObject.AddTextItem("result", fCurrentObject);

          if (messageType == MessageType.Event)
          {
            ((JsonObject)fCurrentObject).AddTextItem("InterfaceName", new JsonString(interfaceName));
            ((JsonObject)fCurrentObject).AddTextItem("MessageName", new JsonString(messageName));
          }
        }
        else
          this.fCurrentObject = null;
      }
      else
      {
        // Poll messages carry "params" but no "method". ParamsAsArray selects positional array
        // params over named object params.
        if (messageType != MessageType.Poll)
        this.RootObject.AddTextItem("method", new JsonString(methodName));
        if (this.fParamsAsArray)
        	this.fCurrentObject = new JsonArray();
        else        
					this.fCurrentObject = new JsonObject();
        this.RootObject.AddTextItem("params", fCurrentObject);
      }

      // MessageType is assigned last, after the tree is set up.
      this.MessageType = messageType;
    }

    public override void InitializeMessage(IChannel channel, string libraryName,
      string interfaceName, string messageName, MessageType messageType)
    {
      base.InitializeMessage(channel, libraryName, interfaceName, messageName, messageType);
      IntInitializeMessage(channel, libraryName, interfaceName, messageName, messageType);
    }

    public override void InitializeMessageEx(IChannel channel, MessageType messageType)
    {
      base.InitializeMessageEx(channel, messageType);
      IntInitializeMessage(channel, string.Empty, string.Empty, string.Empty, messageType);
    }

    public override void InitializeEventMessage(IChannel channel, string libraryName,
      string interfaceName, string messageName)
    {
      base.InitializeEventMessage(channel, libraryName, interfaceName, messageName);
      IntInitializeMessage(channel, libraryName, interfaceName, messageName, MessageType.Event);
    }

    /// <summary>
    /// Each call replaces the serializer and the whole root, so any earlier tree is discarded, and
    /// it resets the cursor to the root.
    /// </summary>
    private void InitializeJsonSerializer(JsonVersion version)
    {
      this.InitializeSerializer();

      fRootObject = new JsonObject();
      if (version == JsonVersion.version_2_0)
        fRootObject.AddTextItem("jsonrpc", new JsonString("2.0"));

      else if (fIncludeMessageVersion)
        fRootObject.AddTextItem("version", new JsonString("1.1"));

      fCurrentObject = this.RootObject;
    }

    public override void InitializeExceptionMessage(IChannel channel, string libraryName, string interfaceName,
      string messageName, Exception exception)
    {
      // The base initialization runs first, then WriteException replaces the tree with the error
      // document.
      base.InitializeExceptionMessage(channel, libraryName, interfaceName, messageName, exception);
      WriteException(exception);
    }

    /// <summary>
    /// Builds {name, message, roexception: {type, data}}, the layout InternalReadException parses.
    /// The exception's fields are written while the cursor points at the new data object, which is
    /// left as the cursor afterwards.
    /// </summary>
    private void InternalWriteException(JsonObject root, Exception exception)
    {
      String exceptionMessage = GetExceptionMessage(exception);
      String type = TypeHelpers.GetTypeName(exception.GetType());

      root.AddTextItem("name", new JsonString(this.fExtendedExceptionClass));
      root.AddTextItem("message", new JsonString(exceptionMessage));

      JsonObject roxException = new JsonObject();
      root.AddTextItem("roexception", roxException);
      roxException.AddTextItem("type", new JsonString(type));

      JsonObject data = new JsonObject();
      fCurrentObject = data;
      _serializer.WriteObject("error", exception);
      roxException.AddTextItem("data", data);
    }

    public override void WriteException(Exception exception)
    {
      // Errors are written in the version the sender used.
      this.InitializeJsonSerializer(fActualVersion);

      JsonObject error = new JsonObject();
      fRootObject.AddTextItem("error", error);

      // Only version 2.0 echoes the id, and it writes JSON null when no id is known.
      if (fActualVersion == JsonVersion.version_2_0)
      {
        JsonBaseObject idObj = String.IsNullOrEmpty(fId) ? (JsonBaseObject)JsonNull.Null : (JsonBaseObject)new JsonString(fId);
        fRootObject.AddTextItem("id", idObj);
      }

      // The extended form is used only for ServerException instances when SendExtendedException is
      // set.
      if (fSendExtendedException && (exception is ServerException))
      {
        InternalWriteException(error, exception);
      }
      else
      {
        if (fActualVersion == JsonVersion.version_2_0)
        {
          // Version 2.0 errors get the generic server error code -32000. The full detail is nested
          // under "data", which is where ReadException looks for it.
          error.AddTextItem("code", new JsonNumber(-32000));
          error.AddTextItem("message", new JsonString("Server error"));

          JsonObject data = new JsonObject();
          error.AddTextItem("data", data);
          InternalWriteException(data, exception);
        }
        else
        {
          // The version 1.1 form carries the type under "meta" but no field data, so the reading
          // side can rebuild only the exception's type and message.
          String exceptionMessage = GetExceptionMessage(exception);
          String type = TypeHelpers.GetTypeName(exception.GetType());

          error.AddTextItem("name", new JsonString(JSON_RPC_ERROR_NAME));
          error.AddTextItem("code", new JsonString("1"));
          error.AddTextItem("message", new JsonString(exceptionMessage));

          JsonObject meta = new JsonObject();
          error.AddTextItem("meta", meta);
          meta.AddTextItem("type", new JsonString(type));
        }
      }
    }

    protected override void InternalWriteToStream(Stream stream)
    {
      switch (MessageType)
      {
        case MessageType.Event:
        case MessageType.QueryServiceInfo:
        case MessageType.Poll:
        case MessageType.PollResponse:
          // AddOrReplace keeps repeated writes from adding duplicate "type" keys. Request and
          // Response need no code, and Exception matches no case and is skipped.
          fRootObject.AddOrReplaceTextItem("type", new JsonNumber(MessageTypeToCode(MessageType)));
          break;
        case MessageType.Request:
        case MessageType.Response:
          break;
      }


      // SessionIdAsId overrides any other id with the braced ClientID.
      if (fSessionIdAsId)
        this.fId = this.ClientID.ToString("B");

      else if ((this.MessageType == MessageType.Request || this.MessageType == MessageType.QueryServiceInfo) && (fVersion == JsonVersion.version_2_0))
        this.fId = GenerateID().ToString();

      if (fId != null)
        this.RootObject.AddOrReplaceTextItem("id", new JsonString(fId));
      
      // The buffer's initial 128 characters is only a starting capacity; the builder grows as
      // needed.
      System.Text.StringBuilder sb = new StringBuilder(128);
      JsonWriter writer = new JsonWriter(sb, fIndent);
      this.RootObject.Serialize(writer);
			
      StreamHelpers.Utf8StringToStream(sb.ToString(), stream);
    }

    /// <summary>
    /// Inverse of MessageTypeToCode. Any other code throws, so a document with an unknown "type"
    /// value cannot be read.
    /// </summary>
    private static MessageType CodeToMessageType(int code)
    {
      switch (code)
      {
        case MESSAGE_TYPE_EVENT:
          return MessageType.Event;

        case MESSAGE_TYPE_POLL:
          return MessageType.Poll;

        case MESSAGE_TYPE_POLLRESPONSE:
          return MessageType.PollResponse;

        case MESSAGE_TYPE_QUERYSERVICEINFO:
          return MessageType.QueryServiceInfo;
      }
      throw new SerializerException("Unsupported message type: " + code);
    }

    /// <summary>
    /// Request, Response and Exception have no code and throw here, but InternalWriteToStream calls
    /// this only for the four coded types.
    /// </summary>
    private static int MessageTypeToCode(MessageType type)
    {
      switch (type)
      {
        case MessageType.Event:
          return MESSAGE_TYPE_EVENT;
        case MessageType.Poll:
          return MESSAGE_TYPE_POLL;
        case MessageType.PollResponse:
          return MESSAGE_TYPE_POLLRESPONSE;
        case MessageType.QueryServiceInfo:
          return MESSAGE_TYPE_QUERYSERVICEINFO;
      }
      throw new SerializerException("Unsupported message type: " + type);
    }
  }
}
