/*
 * Reads and writes messages as a single BSON document laid out like JSON-RPC: "method" and
 * "params" for requests, "result" for responses, "error" for exceptions, plus an integer "type"
 * code for events, polls, poll responses and service-info queries. Reading loads the whole stream
 * into RootObject, works out the message kind and names from those fields, and points
 * CurrentObject at the part the BsonSerializer reads from. Writing first needs one of the
 * Initialize methods or WriteException, each of which makes a fresh RootObject and serializer.
 * InternalWriteToStream then adds the type code and id and writes the document out. CurrentObject
 * is the state shared with the serializer, which is built over this message.
 */
using System;

namespace BranoMex.SDK
{
	[System.Drawing.ToolboxBitmap(typeof(BranoMex.SDK.Message), "Glyphs.BsonMessage.bmp")]
	[MessageAttribute("bson")]
	public class BsonMessage : Message
	{
		/// <summary>
		/// Written as the error "name" only when SendExtendedException is on and the exception is a
		/// ServerException.
		/// </summary>
		private const string DEFAULT_EXTENDED_EXCEPTION_CLASS_NAME = "ROBSONException";
		private const string JSON_RPC_ERROR_NAME = "JsonRPCError";
        /// <summary>
        /// Codes for the "type" field. Only these four kinds carry one; requests, responses and
        /// exceptions are told apart by their "method", "error" or "result" fields instead.
        /// </summary>
        private const int MESSAGE_TYPE_EVENT = 2;
        private const int MESSAGE_TYPE_QUERYSERVICEINFO = 4;
		private const int MESSAGE_TYPE_POLL = 128;
		private const int MESSAGE_TYPE_POLLRESPONSE = 129;

		private string sId;
		private bool bParamsAsArray;
		private bool bSessionIdAsId;
		private bool bWrapResult;
		private bool bIncludeTypeName;
		private bool bIncludeMessageVersion;
		private bool bSendExtendedException;
		private string sExtendedExceptionClassName;
		/// <summary>
		/// Replaced on every read, initialize and WriteException call, so nothing from an earlier
		/// message survives.
		/// </summary>
		private BsonDocument fRootObject;
		/// <summary>
		/// The element the current read or write works inside: "params", "result", an error
		/// document or its "data" document, or null when a response is not wrapped.
		/// </summary>
		private BsonElement fCurrentObject;
		private bool bContainsData;

		/// <summary>
		/// By default the version field is included, extended exceptions are off, and the remaining
		/// flags start false.
		/// </summary>
		public BsonMessage()
		{
			bSendExtendedException = false;
			bIncludeTypeName = false;
			bIncludeMessageVersion = true;
			sExtendedExceptionClassName = DEFAULT_EXTENDED_EXCEPTION_CLASS_NAME;
		}

		[System.ComponentModel.Browsable(false)]
		public string Id
		{
			get { return sId; }
			set { sId = value; }
		}

		[System.ComponentModel.DefaultValue(typeof(Boolean), "false")]
		[System.ComponentModel.Category("Message")]
		public bool ParamsAsArray
		{
			get { return bParamsAsArray; }
			set { bParamsAsArray = value; }
		}

		[System.ComponentModel.Category("Message")]
		[System.ComponentModel.DefaultValue(typeof(Boolean), "false")]
		public bool WrapResult
		{
			get { return bWrapResult; }
			set { bWrapResult = value; }
		}

		[System.ComponentModel.Category("Message")]
		[System.ComponentModel.DefaultValue(typeof(Boolean), "false")]
		public bool SessionIdAsId
		{
			get { return bSessionIdAsId; }
			set { bSessionIdAsId = value; }
		}

		[System.ComponentModel.Category("Message")]
		[System.ComponentModel.DefaultValue(typeof(Boolean), "false")]
		public bool IncludeTypeName
		{
			get { return bIncludeTypeName; }
			set { bIncludeTypeName = value; }
		}

		[System.ComponentModel.Browsable(false)]
		public bool IncludeMessageVersion
		{
			get { return bIncludeMessageVersion; }
			set { bIncludeMessageVersion = value; }
		}

		[System.ComponentModel.DefaultValue(typeof(Boolean), "false")]
		[System.ComponentModel.Category("Message")]
		public bool SendExtendedException
		{
			get { return bSendExtendedException; }
			set { bSendExtendedException = value; }
		}

		[System.ComponentModel.DefaultValue(typeof(String), "ROBSONException")]
		[System.ComponentModel.Category("Message")]
		public string ExtendedExceptionClass
		{
			get { return sExtendedExceptionClassName; }
			set { sExtendedExceptionClassName = value; }
		}

		public override string DefaultDispatcherName
		{
			get { return "bson"; }
		}

		public override string ContentType
		{
			get {return "application/bson; charset=utf-8";}
		}

		public BsonDocument RootObject
		{
			get {return fRootObject;}
		}

		public BsonElement CurrentObject
		{
			get { return fCurrentObject;}
			set { fCurrentObject = value;}
		}

		public bool ContainsData
		{
			get { return bContainsData;}
			set { bContainsData = value;}
		}

		/// <summary>
		/// CloneFrom copies the base state, and then only the settings are copied here; RootObject,
		/// CurrentObject and Id are not, so the clone has no document until it is initialized or
		/// read.
		/// </summary>
		public override IMessage Clone()
		{
			BsonMessage msg = new BsonMessage();

			msg.CloneFrom(this);

			msg.bIncludeTypeName = this.bIncludeTypeName;
			msg.bIncludeMessageVersion = this.bIncludeMessageVersion;
			msg.bSessionIdAsId = this.bSessionIdAsId;
			msg.bSendExtendedException = this.bSendExtendedException;
			msg.sExtendedExceptionClassName = this.sExtendedExceptionClassName;
			msg.bParamsAsArray = this.bParamsAsArray;
			msg.bWrapResult = this.bWrapResult;

			return msg;
		}

		/// <summary>
		/// Falls back in stages. A missing document or string "message" gives "Unknown exception".
		/// A missing "roexception"/"meta" document or string "type" gives an untyped exception with
		/// the message. A missing "data" gives a typed exception with no fields read.
		/// </summary>
		public override Exception ReadException()
		{
			if (fCurrentObject == null || fCurrentObject.Type != BsonType.EmbeddedDocument)
				return CreateException(null, "Unknown exception");

            BsonElement sMessageElement = fCurrentObject.AsDocument.FindItem("message");
			if (sMessageElement == null || !sMessageElement.IsString())
				return CreateException(null, "Unknown exception");

			string sMessage = sMessageElement.AsString;
            string sMessageType;
			
			BsonElement fMetaObject = fCurrentObject.AsDocument.FindItem("roexception");
			if (fMetaObject == null)
                fMetaObject = fCurrentObject.AsDocument.FindItem("meta");
			if (fMetaObject == null || !fMetaObject.IsDocument())
				return CreateException(null, sMessage);

			BsonElement fTypeObject = fMetaObject.AsDocument.FindItem("type");
			if (fTypeObject == null || !fTypeObject.IsString())
				return CreateException(null, sMessage);

			sMessageType = fTypeObject.AsString;
			BsonElement fValuesObject = fMetaObject.AsDocument.FindItem("data");
			if (fValuesObject == null)
				return CreateException(sMessageType, sMessage);

			// CurrentObject is moved to "data" so ReadObjectData fills the exception from it, and
			// the finally block puts it back even if reading throws.
			BsonElement fSaveCurrentObject = fCurrentObject;
			try
			{
				fCurrentObject = fValuesObject;
				var Exception = CreateException(sMessageType, sMessage);
				this._serializer.ReadObjectData(Exception);
				return Exception;
			}
			finally
			{
				fCurrentObject = fSaveCurrentObject;
			}
		}

		protected override void InitializeSerializer()
		{
			this._serializer = new BsonSerializer(this);
		}

		/// <summary>
		/// A stream that cannot seek is first copied into a Types.Binary, so Position and Length
		/// can be used below.
		/// </summary>
		protected override void InternalReadFromStream(System.IO.Stream stream)
		{
			System.IO.Stream sBinary = null;
			if (stream.CanSeek)
				sBinary = stream;
			else
			{
				sBinary = new Types.Binary();
				(sBinary as Types.Binary).LoadFromStream(stream);
			}

			sBinary.Position = 0;

			this.InitializeSerializer();
			this.fRootObject = new BsonDocument();
			// Position was just reset to 0, so the length passed is the whole stream.
			BsonUtils.ReadDocumentFromStream(fRootObject, sBinary, (int)(sBinary.Length - sBinary.Position));

			// A string id is kept as is. A double id is formatted with the invariant culture, e.g.
			// 5.0 becomes "5". Any other type leaves the id null.
			BsonElement fIdElement = fRootObject.FindItem("id");
			if (fIdElement == null)
				sId = null;
			else
				if (fIdElement.Type == BsonType.UTF8String)
					sId = fIdElement.AsString;
				else
					if (fIdElement.Type == BsonType.Double)
						sId = fIdElement.AsDouble.ToString(System.Globalization.NumberFormatInfo.InvariantInfo);
					else
						sId = null;

			// With SessionIdAsId the id must parse as a Guid; for example, the numeric id "5"
			// makes the Guid constructor throw a FormatException.
			if (bSessionIdAsId && sId != null)
				ClientID = new Guid(sId);

			BsonElement fTypeElement = fRootObject.FindItem("type");

			if (fTypeElement != null)
			{
				// A "type" that is not Int32 leaves MessageType unchanged. An unknown code throws
				// a SerializerException from CodeToMessageType.
				if (fTypeElement.Type == BsonType.Int32)
					MessageType = CodeToMessageType(fTypeElement.AsInt32);

				// Polls carry their data in "params" and the other typed messages in "result". A
				// missing element becomes an empty document so later lookups have something to
				// search.
				fCurrentObject = fRootObject.FindItem(MessageType == MessageType.Poll ? "params" : "result") ?? BsonElement.CreateDocument();

				// A service-info query has InterfaceName at the root, while an event has both of
				// its names inside the result document.
				if (MessageType == MessageType.QueryServiceInfo)
					InterfaceName = fRootObject.ItemByName("InterfaceName").AsString;
				else if (MessageType == MessageType.Event)
				{
					InterfaceName = fCurrentObject.AsDocument.ItemByName("InterfaceName").AsString;
					MessageName = fCurrentObject.AsDocument.ItemByName("MessageName").AsString;
				}
			}
			else
			{
				BsonElement fMethodElement = fRootObject.FindItem("method");
				if (fMethodElement != null && fMethodElement.IsString())
				{
					MessageType = BranoMex.SDK.MessageType.Request;
					InterfaceName = "Default";
					MessageName = fMethodElement.AsString;
					// The name is split at the first dot: "Orders.Get" gives interface "Orders"
					// and message "Get", "A.B.C" gives "A" and "B.C", and a name with no dot stays
					// on "Default".
					if (MessageName.IndexOf('.') >= 0)
					{
						InterfaceName = MessageName.Substring(0, MessageName.IndexOf('.'));
						MessageName = MessageName.Substring(InterfaceName.Length + 1);
					}
					fCurrentObject = fRootObject.ItemByName("params");
				}
				else
				{
					BsonElement fErrorElement = fRootObject.FindItem("error");
					// An error document makes this an Exception message, with CurrentObject on
					// that document, the shape ReadException expects.
					if (fErrorElement != null && fErrorElement.IsDocument())
					{
						this.MessageType = BranoMex.SDK.MessageType.Exception;
						this.fCurrentObject = fErrorElement;
						this.ProcessException();
					}
					else
					{
						// Anything without type, method or error is taken as a plain response.
						this.fCurrentObject = fRootObject.FindItem("result") ?? BsonElement.CreateDocument();
						this.MessageType = BranoMex.SDK.MessageType.Response;
					}
				}
			}
		}

		/// <summary>
		/// Builds the skeleton of an outgoing message. The method name is prefixed with the
		/// interface unless the interface is empty or "Default", so "Orders" and "Get" give
		/// "Orders.Get".
		/// </summary>
		internal void IntInitializeMessage(IChannel channel, string libraryName, string interfaceName, string messageName, BranoMex.SDK.MessageType messageType)
		{
			var lMessageName = messageName;

			if (!string.IsNullOrEmpty(interfaceName) && interfaceName != "Default")
				lMessageName = interfaceName + "." + lMessageName;

			this.InitializeBsonSerializer();
			this.bContainsData = false;

			// Exception messages get only the root here; WriteException adds the error document.
			if (messageType == BranoMex.SDK.MessageType.Exception)
			{
			}
			else if (messageType == BranoMex.SDK.MessageType.QueryServiceInfo)
				this.RootObject.AddString("InterfaceName", interfaceName);
			else if (messageType == BranoMex.SDK.MessageType.Response || messageType == BranoMex.SDK.MessageType.PollResponse || messageType == BranoMex.SDK.MessageType.Event)
			{
				// Without WrapResult no result document exists and CurrentObject is null, which is
				// why CheckForOutputParameters refuses out parameters in that case.
				if (this.bWrapResult)
				{
					this.fCurrentObject = this.RootObject.AddDocument("result");
					if (messageType == BranoMex.SDK.MessageType.Event)
					{
						this.fCurrentObject.AsDocument.AddString("InterfaceName", interfaceName);
						this.fCurrentObject.AsDocument.AddString("MessageName", messageName);
					}
				}
				else
					this.fCurrentObject = null;
			}
			else
			{
				// Polls send only "params". Requests also get "method", and their parameters go in
				// an array or a named document depending on ParamsAsArray.
				if (messageType != BranoMex.SDK.MessageType.Poll)
					this.RootObject.AddString("method", lMessageName);
				if (this.bParamsAsArray)
					this.fCurrentObject = this.RootObject.AddArray("params");
				else
					this.fCurrentObject = this.RootObject.AddDocument("params");
			}

			this.MessageType = messageType;
		}

		public override void InitializeMessage(IChannel channel, string libraryName, string interfaceName, string messageName, MessageType messageType)
		{
			base.InitializeMessage(channel, libraryName, interfaceName, messageName, messageType);

			this.IntInitializeMessage(channel, libraryName, interfaceName, messageName, messageType);
		}

		public override void InitializeMessageEx(IChannel channel, MessageType messageType)
		{
			base.InitializeMessageEx(channel, messageType);

			// Empty names mean a request built this way gets an empty "method" string.
			this.IntInitializeMessage(channel, string.Empty, string.Empty, string.Empty, messageType);
		}

		public override void InitializeEventMessage(IChannel channel, string libraryName, string interfaceName, string messageName)
		{
			base.InitializeEventMessage(channel, libraryName, interfaceName, messageName);

			this.IntInitializeMessage(channel, libraryName, interfaceName, messageName, BranoMex.SDK.MessageType.Event);
		}

		/// <summary>
		/// When enabled, "version" is the first field added, before anything the callers add.
		/// </summary>
		private void InitializeBsonSerializer()
		{
			this.InitializeSerializer();
			this.fRootObject = new BsonDocument();

			if (this.bIncludeMessageVersion)
				this.fRootObject.AddString("version", "1.1");
		}

		public override void InitializeExceptionMessage(IChannel channel, string libraryName, string interfaceName, string messageName, Exception exception)
		{
			base.InitializeExceptionMessage(channel, libraryName, interfaceName, messageName, exception);

			this.WriteException(exception);
		}

		/// <summary>
		/// Writes one of two error shapes. The extended shape (name, message, and "roexception"
		/// with type and data) is used only for a ServerException with SendExtendedException on.
		/// Otherwise the shape is name "JsonRPCError", code "1" as a string, message, and "meta"
		/// with the type. ReadException accepts either.
		/// </summary>
		public override void WriteException(Exception exception)
		{
			this.InitializeBsonSerializer();
			var lError = this.fRootObject.AddDocument("error").AsDocument;
			var lMessage = this.GetExceptionMessage(exception);
			var type = TypeHelpers.GetTypeName(exception.GetType());

			if (this.bSendExtendedException && exception as BranoMex.SDK.Types.ServerException != null)
			{
				lError.AddString("name", this.sExtendedExceptionClassName);
				lError.AddString("message", lMessage);
				var lInner = lError.AddDocument("roexception").AsDocument;
				lInner.AddString("type", type);
				var lValues = lInner.AddDocument("data");
				// The serializer writes into CurrentObject, so pointing it at "data" places the
				// exception's fields there.
				this.fCurrentObject = lValues;
				this._serializer.WriteObject("error", exception);
			}
			else
			{
				lError.AddString("name", JSON_RPC_ERROR_NAME);
				lError.AddString("code", "1");
				lError.AddString("message", lMessage);

				var lMeta = lError.AddDocument("meta");
				lMeta.AsDocument.AddString("type", type);
			}
		}

		protected override void InternalWriteToStream(System.IO.Stream stream)
		{
			// Only the four coded kinds get a "type" field, matching what InternalReadFromStream
			// looks for.
			switch (this.MessageType)
			{
				case BranoMex.SDK.MessageType.Event:
				case BranoMex.SDK.MessageType.Poll:
				case BranoMex.SDK.MessageType.PollResponse:
				case BranoMex.SDK.MessageType.QueryServiceInfo:
					this.fRootObject.AddInt32("type", MessageTypeToCode(this.MessageType));
					break;

				default:
					break;
			}

			// With SessionIdAsId the id is always ClientID, stored in sId in braced "B" form and
			// written as a BSON Guid. Otherwise a string id is written only when one was set or
			// read.
			if (this.bSessionIdAsId)
				this.sId = ClientID.ToString("B");

			if (this.sId != null)
				if (this.bSessionIdAsId)
					RootObject.AddGuid("id", ClientID);
				else
					RootObject.AddString("id", this.sId);

			BsonUtils.WriteDocumentToStream(this.RootObject, stream);
		}

		/// <summary>
		/// Inverse of MessageTypeToCode; an unknown code throws rather than guessing a kind.
		/// </summary>
		private static MessageType CodeToMessageType(int code)
		{
			switch (code)
			{
				case MESSAGE_TYPE_EVENT : return BranoMex.SDK.MessageType.Event;
				case MESSAGE_TYPE_POLL : return BranoMex.SDK.MessageType.Poll;
				case MESSAGE_TYPE_POLLRESPONSE : return BranoMex.SDK.MessageType.PollResponse;
				case MESSAGE_TYPE_QUERYSERVICEINFO: return BranoMex.SDK.MessageType.QueryServiceInfo;
				default :
					throw new BranoMex.SDK.Exceptions.SerializerException("Unsupported message type: " + code);
			}
		}

		private static int MessageTypeToCode(MessageType type)
		{
			switch (type)
			{
				case BranoMex.SDK.MessageType.Event : return MESSAGE_TYPE_EVENT;
				case BranoMex.SDK.MessageType.Poll : return MESSAGE_TYPE_POLL;
				case BranoMex.SDK.MessageType.PollResponse : return MESSAGE_TYPE_POLLRESPONSE;
				case BranoMex.SDK.MessageType.QueryServiceInfo : return MESSAGE_TYPE_QUERYSERVICEINFO;
				default :
					throw new BranoMex.SDK.Exceptions.SerializerException("Unsupported message type: " + type);
			}
		}

        protected override void CheckForOutputParameters()
        {
            // Var and out values need a result document to go into, and one exists only when
            // WrapResult is set.
            if ( !bWrapResult )
                throw new BranoMex.SDK.Exceptions.SerializerException("BsonMessage. Var and Out parameters are supported only when WrapResult is set.");
        }
    }
}
