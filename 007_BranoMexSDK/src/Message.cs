/*
 * Defines the abstract base for a message that writes named, typed parameters through a Serializer
 * and moves the result to and from streams, optionally wrapped in a chain of named envelopes. A
 * caller first initializes the message through one of the Initialize overloads, which here only
 * raise OnInitializeMessage. It then writes or reads parameters; each call forwards to the
 * _serializer field and raises a before-write or after-read event. WriteToStream and
 * ReadFromStream leave the wire format to subclass overrides, passing output through the enabled
 * envelopes on write and removing recognized envelope headers on read. Server exceptions are
 * rebuilt by CreateException and rethrown by ProcessException, and a static helper picks a message
 * type from the last segment of a target URI's path.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Xml;
using BranoMex.SDK.Helpers;
using BranoMex.SDK.Types;

namespace BranoMex.SDK
{
    /// <summary>
    /// Subclasses supply the concrete format: they create the serializer, implement the stream read
    /// and write, and implement exception transport. Deriving from Component lets instances be
    /// placed on a designer surface, which is what the Browsable and
    /// DesignerSerializationVisibility attributes below control.
    /// </summary>
    public abstract class Message : Component, IMessage
    {
        /// <summary>
        /// Implementations are expected to produce a new instance; CloneFrom is the protected
        /// helper that copies the shared settings into it.
        /// </summary>
        public abstract IMessage Clone();
        /// <summary>
        /// Expected to assign _serializer; every Write and Read method dereferences that field
        /// without a null check, so it must be set first.
        /// </summary>
        protected abstract void InitializeSerializer();
        /// <summary>
        /// Receives either the caller's stream or a scratch MemoryStream when envelopes are
        /// configured, so implementations should not rely on the stream's concrete type.
        /// </summary>
        protected abstract void InternalWriteToStream(Stream stream);
        /// <summary>
        /// Receives the stream after envelope unwrapping, which may be a different stream object
        /// from the one passed to ReadFromStream.
        /// </summary>
        protected abstract void InternalReadFromStream(Stream stream);
        public abstract string DefaultDispatcherName { get; }
        /// <summary>
        /// ProcessException throws whatever this returns, and falls back to a generic exception
        /// when it returns null.
        /// </summary>
        public abstract Exception ReadException();
        public abstract void WriteException(Exception exception);

        /// <summary>
        /// The prefix defaults set here must match the DefaultValue attributes on the two exception
        /// properties, so the designer treats these values as unchanged.
        /// </summary>
        protected Message()
        {
            // Because the collection is created here, Envelopes is non-null for any instance built
            // through this constructor.
            fEnvelopes = new MessageEnvelopes();
            fAddServerExceptionPrefix = true;
            fServerExceptionPrefix = SERVER_EXCEPTION_PREFIX;
        }

        /// <summary>
        /// On explicit disposal, Clear gives subclasses a chance to drop their parameter data
        /// before the component is torn down.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Clear();
            base.Dispose(disposing);
        }

		/// <summary>
		/// Initializes the message when created by a BranoMex SDK Channel object prior to Write/Read.
		/// </summary>
		/// <param name="channel">The Channel object generating the Message.</param>
		/// <param name="interfaceName">The name of the Interface this Message will access.</param>
		/// <param name="messageName">The name of the Method this Message will access.</param>
		/// <param name="messageType">The type of the message.</param>
		public void InitializeMessage(IChannel channel, string interfaceName, string messageName, MessageType messageType)
		{
			// An empty library name stands in for "no library" in every short overload in this
			// group.
			InitializeMessage(channel, string.Empty, interfaceName, messageName, messageType);
		}

		/// <summary>
		/// The base version only raises OnInitializeMessage: libraryName and messageType are not
		/// passed on, and MessageType, MessageName and InterfaceName stay unset unless a subclass
		/// override assigns them through their protected setters.
		/// </summary>
		public virtual void InitializeMessage(IChannel channel, string libraryName, string interfaceName, string messageName, MessageType messageType)
		{
			TriggerOnInitializeMessage(channel, interfaceName, messageName, null);
		}
        
        /// <summary>
        /// Raises the initialize event with null interface and message names, so handlers must
        /// allow for both being null.
        /// </summary>
        public virtual void InitializeMessageEx(IChannel channel, MessageType messageType)
        {
            TriggerOnInitializeMessage(channel, null, null, null);
        }

        /// <summary>
        /// Helper method to call InitializeMessage, avoid having to pass the message type when retrieving a MessageConvertor for a request
        /// Just passes messageType = MessageType.Request.
        /// </summary>
        public void InitializeRequestMessage(IChannel channel, string interfaceName, string messageName)
        {
            InitializeRequestMessage(channel, string.Empty, interfaceName, messageName);
        }

		public void InitializeRequestMessage(IChannel channel, string libraryName, string interfaceName, string messageName)
        {
            // Both request overloads end here, pinning the message type to Request; in the base
            // class that value is then dropped by InitializeMessage.
            InitializeMessage(channel, libraryName, interfaceName, messageName, MessageType.Request);
        }

        /// <summary>
        /// InitializeResponseMessage
        /// </summary>
        public void InitializeResponseMessage(IChannel channel, string interfaceName, string messageName)
        {
            InitializeResponseMessage(channel, string.Empty, interfaceName, messageName);
        }

		public void InitializeResponseMessage(IChannel channel, string libraryName, string interfaceName, string messageName)
        {
            // Same path as the request helpers, with the type fixed to Response.
            InitializeMessage(channel, libraryName, interfaceName, messageName, MessageType.Response);
        }

		/// <summary>
		/// Initializes a Message that will hold an exception to be sent to the client.
		/// </summary>
		/// <param name="channel">The channel that is used for communication.</param>
        /// <param name="interfaceName">The name of the interface the exception belongs to.</param>
        /// <param name="messageName">The name of the method the exception occured in</param>
        /// <param name="exception">The exception to wrap into the message.</param>
		public void InitializeExceptionMessage(IChannel channel, string interfaceName, string messageName, Exception exception)
        {
            InitializeExceptionMessage(channel, string.Empty, interfaceName, messageName, exception);
        }

		/// <summary>
		/// The exception reaches handlers only through InitMessageEventArgs; serializing it into
		/// the message is left to subclasses, for example through WriteException.
		/// </summary>
		public virtual void InitializeExceptionMessage(IChannel channel, string libraryName, string interfaceName, string messageName, Exception exception)
        {
            TriggerOnInitializeMessage(channel, interfaceName, messageName, exception);
		}

		/// <summary>
        /// Initializes a Message that will hold an event to be sent to the service.
		/// </summary>
		/// <param name="channel">The channel that is used for communication.</param>
        /// <param name="interfaceName">The name of the service that receives the call.</param>
		/// <param name="messageName">The name of the method to call.</param>
        public void InitializeEventMessage(IChannel channel, string interfaceName, string messageName)
        {
            InitializeEventMessage(channel, string.Empty, interfaceName, messageName);
        }

		/// <summary>
		/// Like InitializeMessage, the base version only raises the event, with no exception
		/// attached.
		/// </summary>
		public virtual void InitializeEventMessage(IChannel channel, string libraryName, string interfaceName, string messageName)
        {
            TriggerOnInitializeMessage(channel, interfaceName, messageName, null);
		}

        /// <summary>
        /// Called by the Channel that created this message, after all messages have been read or written.
        /// </summary>
        public virtual void FinalizeMessage()
        {
            // Subclasses that override this should call the base version, or OnFinalizeMessage
            // handlers will not run.
            TriggerOnFinalizeMessage();
        }

		/// <summary>
		/// Called before reading any parameters.
		/// </summary>
		public virtual void InitializeRead(IChannel channel)
        { }

        /// <summary>
        /// Set attribute for IChannel
        /// </summary>
        public virtual void SetAttributes(IChannel channel, string[] attributeNames, string[] attributeValues)
        { }

        /// <summary>
        /// Clear attributes for IChannel
        /// </summary>
        public virtual void ClearAttributes(IChannel channel)
        { }

        /// <summary>
        /// Called by the client channel object to prepare for writing the message.
        /// </summary>
        public virtual void InitializeRequest(IRequest channel)
        { }

		/// <summary>
        /// Called by the Channel that created this message, prior to sending or after all messages have been received.
		/// </summary>
        /// <param name="channel">The channel that created this message.</param>
        public virtual void FinalizeRequest(IRequest channel)
        { }


        /// <summary>
        /// Clear all information or parameters from the message.
        /// </summary>
        public virtual void Clear()
        { }

		/// <summary>
		/// Copies all generic information from a Message to a new instance.
		/// </summary>
		/// <param name="message">The message to COPY, not clone, meaning the source message is not automatically destroyed.</param>
		protected virtual void CloneFrom(Message message)
		{
			// Copies settings, not parameter data: MessageType, MessageName, InterfaceName and the
			// serializer are not copied and must be set on the new instance separately.
			fClientID = message.fClientID;
			fAddServerExceptionPrefix = message.fAddServerExceptionPrefix;
			fServerExceptionPrefix = message.fServerExceptionPrefix;
			// Copying the event delegates means every handler subscribed on the source also fires
			// for the copy.
			OnInitializeMessage = message.OnInitializeMessage;
			OnFinalizeMessage = message.OnFinalizeMessage;
			BeforeWriteMessageParam = message.BeforeWriteMessageParam;
			AfterReadMessageParam = message.AfterReadMessageParam;
			BeforeUnwrapEnvelopes = message.BeforeUnwrapEnvelopes;
			AfterWrapEnvelopes = message.AfterWrapEnvelopes;
			AfterUnwrapEnvelopes = message.AfterUnwrapEnvelopes;
			BeforeWrapEnvelopes = message.BeforeWrapEnvelopes;

			// The same envelope collection object is shared, not duplicated, so adding or removing
			// an envelope on either message affects both.
			fEnvelopes = message.Envelopes;
            fMaxStringSize = message.fMaxStringSize;
		}

		/// <summary>
		/// Returns false by default, so callers going through IMessage see no remapping support
		/// unless a subclass overrides this.
		/// </summary>
		protected virtual bool CanRemapParameters()
		{
			return false;
		}

        /// <summary>
        /// The explicit interface members forward to protected virtuals, so subclasses customize
        /// behaviour without these members showing on the public class surface.
        /// </summary>
        bool IMessage.CanRemapParameters()
        {
            return CanRemapParameters();
        }

		protected virtual void RemapParameters(string[] parameters)
		{

		}

		void IMessage.RemapParameters(string[] parameters)
		{
			RemapParameters(parameters);
		}

        /// <summary>
        /// Empty by default; reached only through the IMessage interface.
        /// </summary>
        protected virtual void CheckForOutputParameters()
        {

        }
        void IMessage.CheckForOutputParameters()
        {
            CheckForOutputParameters();
        }

        /// <summary>
        /// With no envelopes the subclass writes straight to the target; otherwise the payload is
        /// built in memory so the envelopes can transform it as a whole before anything reaches the
        /// target.
        /// </summary>
        public void WriteToStream(Stream stream)
        {
            // The test is on the collection count, not on Enabled, so a collection whose entries
            // are all disabled still takes the buffered path and copies the payload through
            // unchanged.
            if (Envelopes.Count > 0)
            {
                Stream lInner = new MemoryStream();
                InternalWriteToStream(lInner);

                // WrapEnvelopes may return a different stream object and rewinds it to position 0,
                // which the copy below needs in order to send the whole wrapped payload.
                lInner = WrapEnvelopes(lInner);
                // prepare return value
                StreamHelpers.CopyStreamToStream(lInner, stream);
            }
            else
                InternalWriteToStream(stream);
        }

        /// <summary>
        /// With no envelopes configured, UnwrapEnvelopes returns the same stream, so the subclass
        /// reads directly from the caller's stream.
        /// </summary>
        public void ReadFromStream(Stream stream)
        {
            Stream lStream = UnwrapEnvelopes(stream);
            InternalReadFromStream(lStream);
        }

        /// <summary>
        /// Creates a new memory stream, writes the message to it and returns it positioned at its start.
        /// </summary>
        public virtual Stream GetStream()
        {
            // WriteToStream leaves the position at the end of the written data, so the stream is
            // rewound before it is returned.
            Stream stream = new MemoryStream();
            WriteToStream(stream);
            stream.Seek(0, SeekOrigin.Begin);
            return stream;
		}

		/// <summary>
		/// Holds the Serializer that is used to process the Message.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Serializer SerializerInstance
		{
			get { return _serializer; }
			set { _serializer = value; }
		}
        /// <summary>
        /// Shared with subclasses: InitializeSerializer or the SerializerInstance setter assigns
        /// it, and every Write, Read and CreateException call uses it.
        /// </summary>
        protected Serializer _serializer;


        /// <summary>
        /// The base getter always returns the generic value and the setter discards whatever is
        /// assigned; subclasses override both to report their real format.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual string ContentType
		{
			get 
			{
				return "application/unknown";
			}
			set	
			{
			}
		}

		#region Exceptions
		/// <summary>
		/// When true, CreateException puts ServerExceptionPrefix in front of every rebuilt
		/// exception message.
		/// </summary>
		[Category("Exceptions"), DefaultValue(true)]
        public bool AddServerExceptionPrefix { get => fAddServerExceptionPrefix; set => fAddServerExceptionPrefix = value; }
        private bool fAddServerExceptionPrefix;

		[Category("Exceptions"), DefaultValue(SERVER_EXCEPTION_PREFIX)]
        public string ServerExceptionPrefix { get => fServerExceptionPrefix; set => fServerExceptionPrefix = value; }
        private string fServerExceptionPrefix;
        #endregion

		#region Write Parameters
		/// <summary>
		/// Write Variant/Object using the given type and streaming format.
		/// </summary>
        public virtual void Write(string name, object value, Type type, StreamingFormat format)
		{
			// The event fires before the value is written, so a BeforeWriteMessageParam handler
			// observes each parameter before it reaches the serializer.
			TriggerBeforeWriteMessageParam(name, value, type);
			_serializer.Write(name, value, type, format);
		}

		/// <summary>
		/// Write int parameter
		/// </summary>
		public void WriteInt32(string name, Int32 value)
		{
			TriggerBeforeWriteMessageParam(name, value);
			_serializer.WriteInt32(name, value);
		}
		public void WriteNullableInt32(string name, Int32? value)
		{
			TriggerBeforeWriteMessageParam(name, value);
			_serializer.WriteNullableInt32(name, value);
		}

		/// <summary>
		/// Write Integer (64Bit) parameter
		/// </summary>
		public void WriteInt64(string name, Int64 value)
		{
			TriggerBeforeWriteMessageParam(name, value);
			_serializer.WriteInt64(name, value);
		}
		public void WriteNullableInt64(string name, Int64? value)
		{
			TriggerBeforeWriteMessageParam(name, value);
			_serializer.WriteNullableInt64(name, value);
		}

		/// <summary>
		/// Write ANSI string parameter
		/// </summary>
		public void WriteAnsiString(string name, string value)
		{
			// The three string writers pass an explicit type and StreamingFormat so handlers can
			// tell the ANSI, wide and UTF-8 encodings apart; most other writers report only the
			// name and value.
			TriggerBeforeWriteMessageParam(name, value, typeof(string), StreamingFormat.AnsiString);
			_serializer.WriteAnsiString(name, value);
		}

        /// <summary>
        /// Write String parameter
        /// </summary>
        public void WriteWideString(string name, string value)
        {
			TriggerBeforeWriteMessageParam(name, value, typeof(string), StreamingFormat.WideString);
			_serializer.WriteWideString(name, value);
        }

        /// <summary>
        /// Write UTF8 String parameter
        /// </summary>
        public void WriteUtf8String(string name, string value)
        {
			TriggerBeforeWriteMessageParam(name, value, typeof(string), StreamingFormat.Utf8String);
			_serializer.WriteUtf8String(name, value);
        }

        /// <summary>
        /// Write Boolean parameter
        /// </summary>
        public void WriteBoolean(string name, bool value)
		{
			TriggerBeforeWriteMessageParam(name, value);
			_serializer.WriteBoolean(name, value);
		}
		public void WriteNullableBoolean(string name, bool? value)
		{
			TriggerBeforeWriteMessageParam(name, value);
			_serializer.WriteNullableBoolean(name, value);
		}

		/// <summary>
		/// Write DateTime Parameter
		/// </summary>
		public void WriteDateTime(string name, DateTime value)
		{
			TriggerBeforeWriteMessageParam(name, value);
			_serializer.WriteDateTime(name, value);
		}
		public void WriteNullableDateTime(string name, DateTime? value)
		{
			TriggerBeforeWriteMessageParam(name, value);
			_serializer.WriteNullableDateTime(name, value);
		}

		/// <summary>
		/// Write Decimal Parameter
		/// </summary>
		public void WriteDecimal(string name, decimal value)
        {
            TriggerBeforeWriteMessageParam(name, value);
            _serializer.WriteDecimal(name, value);
        }
        public void WriteNullableDecimal(string name, decimal? value)
        {
            TriggerBeforeWriteMessageParam(name, value);
            _serializer.WriteNullableDecimal(name, value);
        }

        /// <summary>
        /// Write Double Parameter
        /// </summary>
        public void WriteDouble(string name, double value)
		{
			TriggerBeforeWriteMessageParam(name, value);
			_serializer.WriteDouble(name, value);
		}
		public void WriteNullableDouble(string name, double? value)
		{
			TriggerBeforeWriteMessageParam(name, value);
			_serializer.WriteNullableDouble(name, value);
		}

        /// <summary>
        /// Write Variant Parameter
        /// </summary>
        public void WriteVariant(string name, object value)
		{
			// Variants are reported with typeof(object), since the value's own runtime type need
			// not match the declared parameter type.
			TriggerBeforeWriteMessageParam(name, value, typeof(object), StreamingFormat.Variant);
			_serializer.WriteVariant(name, value);
		}

		/// <summary>
		/// Write Enum Parameter
		/// </summary>
		public void WriteEnum(string name, Enum value)
        {
            TriggerBeforeWriteMessageParam(name, value);
            _serializer.WriteEnum(name, value);
        }

        public void WriteNullableEnum(string name, Enum value)
        {
            TriggerBeforeWriteMessageParam(name, value);
            _serializer.WriteNullableEnum(name, value);
        }

        /// <summary>
        /// Write Currency Parameter
        /// </summary>
        public void WriteCurrency(string name, decimal value)
        {
			TriggerBeforeWriteMessageParam(name, value);
			_serializer.WriteCurrency(name, value);
        }
        public void WriteNullableCurrency(string name, decimal? value)
        {
			TriggerBeforeWriteMessageParam(name, value);
			_serializer.WriteNullableCurrency(name, value);
        }

        /// <summary>
        /// Write Guid parameter
        /// </summary>
        public void WriteGuid(string name, Guid value)
        {
			TriggerBeforeWriteMessageParam(name, value);
			_serializer.WriteGuid(name, value);
        }

        public void WriteNullableGuid(string name, Guid? value)
        {
			TriggerBeforeWriteMessageParam(name, value);
			_serializer.WriteNullableGuid(name, value);
        }

        /// <summary>
        /// Write XML parameter
        /// </summary>
        public void WriteXml(string name, XmlNode value)
        {
			TriggerBeforeWriteMessageParam(name, value);
			_serializer.WriteXml(name, value);
        }
		#endregion

        #region Read Parameters

        /// <summary>
		/// Read a variant / object of the given type and streaming format.
		/// </summary>
        public object Read(string name, Type type, StreamingFormat format)
		{
			// Reads are the reverse of writes: the serializer reads first, then
			// AfterReadMessageParam fires with the value that will be returned.
			object lResult = _serializer.Read(name, type, format);
			TriggerAfterReadMessageParam(name, lResult, type);
			return lResult;
		}

		/// <summary>
		/// Read Integer parameter
		/// </summary>
        public int ReadInt32(string name)
		{
			int lResult = _serializer.ReadInt32(name);
			TriggerAfterReadMessageParam(name, lResult);
			return lResult;
		}
        public Int32? ReadNullableInt32(string name)
        {
            Int32? lResult = _serializer.ReadNullableInt32(name);
            TriggerAfterReadMessageParam(name, lResult);
            return lResult;
        }

		/// <summary>
		/// Read Integer (64Bit) parameter
		/// </summary>
        public Int64 ReadInt64(string name)
		{
			Int64 lResult = _serializer.ReadInt64(name);
			TriggerAfterReadMessageParam(name, lResult);
			return lResult;
		}
        public Int64? ReadNullableInt64(string name)
        {
            Int64? lResult = _serializer.ReadNullableInt64(name);
            TriggerAfterReadMessageParam(name, lResult);
            return lResult;
        }

		/// <summary>
		/// Read Ansistring parameter
		/// </summary>
        public string ReadAnsiString(string name)
		{
			// As with the writers, the string readers report the format they decoded so handlers
			// can distinguish them.
			string lResult = _serializer.ReadAnsiString(name);
			TriggerAfterReadMessageParam(name, lResult, typeof(string), StreamingFormat.AnsiString);
			return lResult;
		}

        /// <summary>
        /// Read String parameter
        /// </summary>
        public string ReadWideString(string name)
        {
            string lResult = _serializer.ReadWideString(name);
			TriggerAfterReadMessageParam(name, lResult, typeof(string), StreamingFormat.WideString);
			return lResult;
        }

        /// <summary>
        /// Read UTF8 String parameter
        /// </summary>
        public string ReadUtf8String(string name)
        {
            string lResult = _serializer.ReadUtf8String(name);
			TriggerAfterReadMessageParam(name, lResult, typeof(string), StreamingFormat.Utf8String);
			return lResult;
        }

		/// <summary>
		/// Read Boolean parameter
		/// </summary>
        public bool ReadBoolean(string name)
		{
			bool lResult = _serializer.ReadBoolean(name);
			TriggerAfterReadMessageParam(name, lResult);
			return lResult;
		}
        public bool? ReadNullableBoolean(string name)
        {
            bool? lResult = _serializer.ReadNullableBoolean(name);
            TriggerAfterReadMessageParam(name, lResult);
            return lResult;
        }

		/// <summary>
		/// Read DateTime Parameter
		/// </summary>
        public DateTime ReadDateTime(string name)
		{
			DateTime lResult = _serializer.ReadDateTime(name);
			TriggerAfterReadMessageParam(name, lResult);
			return lResult;
		}
        public DateTime? ReadNullableDateTime(string name)
        {
            DateTime? lResult = _serializer.ReadNullableDateTime(name);
            TriggerAfterReadMessageParam(name, lResult);
            return lResult;
        }

		/// <summary>
		/// Read Decimal Parameter
		/// </summary>
        public decimal ReadDecimal(string name)
        {
            decimal lResult = _serializer.ReadDecimal(name);
            TriggerAfterReadMessageParam(name, lResult);
            return lResult;
        }
        public decimal? ReadNullableDecimal(string name)
        {
            decimal? lResult = _serializer.ReadNullableDecimal(name);
            TriggerAfterReadMessageParam(name, lResult);
            return lResult;
        }

		/// <summary>
		/// Read Double Parameter
		/// </summary>
        public double ReadDouble(string name)
		{
			double lResult = _serializer.ReadDouble(name);
			TriggerAfterReadMessageParam(name, lResult);
			return lResult;
		}
        public double? ReadNullableDouble(string name)
        {
            double? lResult = _serializer.ReadNullableDouble(name);
            TriggerAfterReadMessageParam(name, lResult);
            return lResult;
        }

		/// <summary>
		/// Read Variant Parameter
		/// </summary>
        public object ReadVariant(string name)
		{
			object lResult = _serializer.ReadVariant(name);
			TriggerAfterReadMessageParam(name, lResult, typeof(object), StreamingFormat.Variant);
			return lResult;
		}

		/// <summary>
		/// Read Enum Parameter
		/// </summary>
        public Enum ReadEnum(string name, Type type)
        {
            // The Type argument tells the serializer which enum to produce; the result is returned
            // boxed as Enum, so callers cast it back.
            Enum lResult = _serializer.ReadEnum(name, type);
            TriggerAfterReadMessageParam(name, lResult);
            return lResult;
        }
        public Enum ReadNullableEnum(string name, Type type)
        {
            Enum lResult = _serializer.ReadNullableEnum(name, type);
            TriggerAfterReadMessageParam(name, lResult);
            return lResult;
        }
		
		/// <summary>
		/// Read Currency Parameter
		/// </summary>
        public decimal ReadCurrency(string name)
        {
            decimal lResult = _serializer.ReadCurrency(name);
            TriggerAfterReadMessageParam(name, lResult);
            return lResult;
        }
        public decimal? ReadNullableCurrency(string name)
        {
            decimal? lResult = _serializer.ReadNullableCurrency(name);
            TriggerAfterReadMessageParam(name, lResult);
            return lResult;
        }

		/// <summary>
		/// Read Guid Parameter
		/// </summary>
        public Guid ReadGuid(string name)
        {
            Guid lResult = _serializer.ReadGuid(name);
			TriggerAfterReadMessageParam(name, lResult);
			return lResult;
        }

        public Guid? ReadNullableGuid(string name)
        {
            Guid? lResult = _serializer.ReadNullableGuid(name);
			TriggerAfterReadMessageParam(name, lResult);
			return lResult;
		}

		/// <summary>
		/// Read XML Parameter
		/// </summary>
        public XmlNode ReadXml(string name)
        {
            XmlNode lResult = _serializer.ReadXml(name);
			TriggerAfterReadMessageParam(name, lResult);
			return lResult;
        }
        #endregion

        /// <summary>
        /// Rebuilds a server exception from its class name and text. With exceptionName "Foo" and
        /// an empty message, the message becomes "Foo", then with the prefix enabled "An exception
        /// occurred on the server: Foo"; if both inputs are empty, the fixed "Unspecified exception
        /// type" text is used instead.
        /// </summary>
        protected Exception CreateException(string exceptionName, string message)
		{
            if (String.IsNullOrEmpty(message))
                message = String.IsNullOrEmpty(exceptionName) ? "Unspecified exception type" : exceptionName;
            
			// The prefix is applied before the type lookup, so even a locally resolved exception
			// type carries it in its message.
			if (fAddServerExceptionPrefix)
                message = ServerExceptionPrefix + message;
			
			Type lType;
			// TypeManager resolves the name to a local Type; an empty name skips the lookup and
			// goes straight to the ServerException fallback.
			if (!String.IsNullOrEmpty(exceptionName))
				lType = TypeManager.FindType(exceptionName);
			else
				lType = null;

			// When no local type matches, the caller still gets a ServerException, and it keeps
			// the unresolved class name in OriginalExceptionClassName.
			if (lType == null)
                return new ServerException(message, true) { OriginalExceptionClassName = exceptionName };

			// The serializer builds the typed instance; if it returns null, the same
			// ServerException fallback as above is used.
			Exception lResult = _serializer.ReadException(lType, message, true);
            return lResult ?? new ServerException(message, true) { OriginalExceptionClassName = exceptionName };
		}

		/// <summary>
		/// Flattens an exception and only its first-level inner exception into one string. An
		/// exception with message "A" and an inner ArgumentException with message "B" gives "A", a
		/// CRLF, then "Inner Exception: ArgumentException: B".
		/// </summary>
		protected string GetExceptionMessage(Exception exception)
		{
			string lResult;
            try
            {
                lResult = exception.Message;
                Exception lInner = exception.InnerException;
                if (lInner != null)
                    lResult += String.Format("\r\nInner Exception: {0}: {1}", lInner.GetType().Name, lInner.Message);
            }
			catch (Exception e)
			{
				// If reading the message properties throws, the text of that secondary exception
				// is returned instead, so this method does not propagate such failures.
				lResult = e.Message;
			}
			return lResult;
		}

		/// <summary>
		/// Copied by CloneFrom along with the other shared settings.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Guid ClientID { get => fClientID; set => fClientID = value; }
        private Guid fClientID;

		/// <summary>
		/// Nothing in this class sets the message type; only subclasses can, through the protected
		/// setter.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public MessageType MessageType { get => fMessageType; protected set => fMessageType = value; }
        private MessageType fMessageType;

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DefaultValue(null)]
        public string MessageName { get => fMessageName; protected set => fMessageName = value; }
        private string fMessageName;

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DefaultValue(null)]
        public string InterfaceName { get => fInterfaceName; protected set => fInterfaceName = value; }
        private string fInterfaceName;


		/// <summary>
		/// Throws an exception to indiciate an error condition during processing a message
		/// </summary>
		protected void ProcessException()
		{
			// This method always ends by throwing: either the exception that ReadException
			// rebuilds or a generic one when nothing was received.
			Exception exception = ReadException();

			if (exception != null)
			{
				throw exception;
			}
			else
				throw new Exception("No Exception Information was received from the Server.");
		}

        /// <summary>
        /// Serializes the whole message through GetStream on every access, then decodes a short
        /// prefix as UTF-8 and passes it to Validate, so repeated checks repeat the full
        /// serialization.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsValidMessage
        {
            get
            {
                // Caps the prefix handed to Validate; for example, a 40-byte message yields a
                // 40-byte buffer and a 500-byte message yields a 100-byte buffer.
                long lMaxLength = 100;

                var lStream = GetStream();
                var lStreamSize = lStream.Length;
                long iSize = lStreamSize <= lMaxLength ? lStreamSize : lMaxLength;

                var lBuffer = new byte[iSize];
                lStream.Read(lBuffer, 0, Convert.ToInt32(iSize - 1));
                var lEncoding = Encoding.UTF8;
                var lString = lEncoding.GetString(lBuffer, 0, lBuffer.Length);

                // Validate returns false in the base class, so this property is false unless a
                // subclass overrides Validate.
                return Validate(lString);
            }
        }

        /// <summary>
        /// Copied by CloneFrom; this class only stores the value.
        /// </summary>
        [DefaultValue(-1)]
        [Category("Security")]
        public int MaxStringSize { get => fMaxStringSize; set => fMaxStringSize = value; }
        private int fMaxStringSize = -1;

        /// <summary>
        /// A const, so it can serve both as the constructor default and as the DefaultValue
        /// attribute argument, which must be a compile-time constant.
        /// </summary>
        const string SERVER_EXCEPTION_PREFIX = "An exception occurred on the server: ";

        /// <summary>
        /// Read-only property: the collection is the one created in the constructor, or the one
        /// shared from another message by CloneFrom.
        /// </summary>
        [Category("Message")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[System.ComponentModel.Editor("BranoMex.SDK.Designtime.MessageEnvelopeEditor, BranoMex.SDK.DesignTime, Version=10.0.0.1623, Culture=neutral, PublicKeyToken=3df3cad1b7aa5098", typeof(System.Drawing.Design.UITypeEditor))]
        public MessageEnvelopes Envelopes { get => fEnvelopes; }
		MessageEnvelopes fEnvelopes;

        /// <summary>
        /// All eight events are copied to clones by CloneFrom. The four stream events fire only
        /// during envelope processing, and their trigger methods rewind the stream before and after
        /// each handler runs.
        /// </summary>
        public event EventHandler<InitMessageEventArgs> OnInitializeMessage;
        public event EventHandler<System.EventArgs> OnFinalizeMessage;
        public event EventHandler<MessageParamEventArgs> BeforeWriteMessageParam;
        public event EventHandler<MessageParamEventArgs> AfterReadMessageParam;
        public event EventHandler<StreamOperationEventArgs> BeforeUnwrapEnvelopes;
        public event EventHandler<StreamOperationEventArgs> AfterWrapEnvelopes;
        public event EventHandler<StreamOperationEventArgs> AfterUnwrapEnvelopes;
        public event EventHandler<StreamOperationEventArgs> BeforeWrapEnvelopes;

        /// <summary>
        /// Each trigger uses a null-conditional invoke, so with no subscribers no event-args object
        /// is allocated.
        /// </summary>
        protected virtual void TriggerOnInitializeMessage(IChannel channel, string interfaceName, string messageName, Exception exception)
        {
            OnInitializeMessage?.Invoke(this, new InitMessageEventArgs(channel, interfaceName, messageName, exception));
        }

        protected virtual void TriggerOnFinalizeMessage()
        {
            OnFinalizeMessage?.Invoke(this, System.EventArgs.Empty);
        }

        /// <summary>
        /// Three overloads exist so each writer can report as much as it knows: name and value
        /// only, plus the type, or plus the type and streaming format.
        /// </summary>
        protected virtual void TriggerBeforeWriteMessageParam(string name, object parameter)
        {
            BeforeWriteMessageParam?.Invoke(this, new MessageParamEventArgs(name, parameter));
        }

        protected virtual void TriggerBeforeWriteMessageParam(string name, object parameter, Type type)
        {
            BeforeWriteMessageParam?.Invoke(this, new MessageParamEventArgs(name, parameter, type));
        }

        protected virtual void TriggerBeforeWriteMessageParam(string name, object parameter, Type type, StreamingFormat format)
        {
            BeforeWriteMessageParam?.Invoke(this, new MessageParamEventArgs(name, parameter, type, format));
        }

        /// <summary>
        /// Mirror of the write-side overloads, used by the Read methods after the serializer
        /// returns.
        /// </summary>
        protected virtual void TriggerAfterReadMessageParam(string name, object parameter)
        {
            AfterReadMessageParam?.Invoke(this, new MessageParamEventArgs(name, parameter));
        }

        protected virtual void TriggerAfterReadMessageParam(string name, object parameter, Type type)
        {
            AfterReadMessageParam?.Invoke(this, new MessageParamEventArgs(name, parameter, type));
        }

        protected virtual void TriggerAfterReadMessageParam(string name, object parameter, Type type, StreamingFormat format)
        {
            AfterReadMessageParam?.Invoke(this, new MessageParamEventArgs(name, parameter, type, format));
        }

            /// <summary>
            /// Base hook for IsValidMessage; subclasses override it to recognize their own format
            /// from the leading bytes.
            /// </summary>
            public virtual bool Validate(string content)
        {
            return false;
        }

        #region Envelope handling

        /// <summary>
        /// Compares only the fixed header bytes at the start of the buffer; a buffer shorter than
        /// the header can never match.
        /// </summary>
        public static bool HasEnvelope(byte[] data)
        {
            if (data.Length < EnvelopeHeader.Length)
                return false;
            for (var i = 0; i < EnvelopeHeader.Length; i++)
                if (data[i] != EnvelopeHeader[i])
                    return false;
            return true;
        }
        /// <summary>
        /// The marker written in front of each wrapped payload and looked for by CheckForEnvelope
        /// on read.
        /// </summary>
        static readonly byte[] EnvelopeHeader = new byte[] { 82, 79, 69, 78, 86 }; //ROENV
        
        /// <summary>
        /// Layout: the header bytes, one length byte, then the encoded marker. For a marker that
        /// encodes to 3 bytes, 5 + 1 + 3 = 9 bytes are written.
        /// </summary>
        public void WriteEnvelopeHeader(MessageEnvelope envelope, Stream stream)
        {
            stream.Write(EnvelopeHeader, 0, EnvelopeHeader.GetLength(0));
            var b = BinHelpers.AnsiStringToBuffer(envelope.EnvelopeMarker);
			// The length must fit in the single byte written next, because CheckForEnvelope reads
			// it back with one ReadByte.
			var len = (byte)b.GetLength(0);
			stream.WriteByte(len);
            stream.Write(b, 0, len);
        }

        /// <summary>
        /// Tries to parse one envelope header at the current position; on success the stream is
        /// left just past the marker and envelopeName holds the decoded marker.
        /// </summary>
        protected bool CheckForEnvelope(Stream stream, out string envelopeName)
        {
            envelopeName = null;
            var position = stream.Position;
            // At least 7 bytes must remain (5 header bytes plus the length byte plus a marker);
            // with 6 or fewer nothing is read and the position is unchanged.
            if (stream.Length - position <= 6L)
                return false;

            var data = new byte[EnvelopeHeader.GetLength(0)];
            stream.Read(data, 0, data.GetLength(0));
            // When the bytes are not the header, the position is restored so the subclass reads
            // the payload from where it started.
            if (!HasEnvelope(data))
            {
                stream.Position = position;
                return false;
            }

            // The single length byte limits marker names to at most 255 bytes.
            var l = (byte)stream.ReadByte();
            if (stream.Length - stream.Position < l)
                return false;

			var eb = new byte[l];
			stream.Read(eb, 0, eb.GetLength(0));
            // The decoded name is the key UnwrapEnvelopes uses to look up the matching entry in
            // Envelopes.
            envelopeName = BinHelpers.AnsiStringFromBuffer(eb);
            return true;
        }

        /// <summary>
        /// Removes envelopes from the outside in: it checks for a header, unwraps with the matching
        /// entry, and repeats on the result until no header is found, then enforces the Required
        /// flags.
        /// </summary>
        protected Stream UnwrapEnvelopes(Stream stream)
        {
            // With no envelopes configured the stream is returned untouched, even if it begins
            // with an envelope header.
            if (Envelopes.Count == 0)
                return stream;

            string lEnvelopeName;

            // CheckForEnvelope needs Length and Position and may move backwards, so a forward-only
            // stream is first buffered into a MemoryStream.
            if (!stream.CanSeek)
            {
                // Read Stream into MemoryStream
                Stream lStream = new MemoryStream();
                StreamHelpers.CopyStreamToStream(stream, lStream);
                lStream.Seek(0, SeekOrigin.Begin);
                stream = lStream;
            }

            // The before-unwrap handler sees the buffered stream from the start, and the trigger
            // rewinds it again afterwards.
            TriggerBeforeUnwrapEnvelopes(stream);
            List<string> lReadEnvelopes = new List<string>();
            // Envelopes are applied in collection order on write, so the last enabled one ends up
            // outermost and is the first header found here.
            while (CheckForEnvelope(stream, out lEnvelopeName))
            {
				// A marker in the data with no configured entry is an error rather than being
				// passed through as payload.
				var item = Envelopes[lEnvelopeName];
				if (item == null) 
                    throw new Exception(String.Format("Envelope '{0}' not found", lEnvelopeName));
				if (item.Envelope == null) 
                    throw new Exception(String.Format("Envelope '{0}' can not be processed; MessageEnvelope property is not assigned.", lEnvelopeName));

				// Records the marker so the Required check below can confirm that each required
				// envelope was seen.
				lReadEnvelopes.Add(lEnvelopeName);
				// Each unwrap returns the inner stream, which replaces the working stream; it is
				// rewound so the next loop pass looks for a nested header at its start.
				stream = item.Envelope.Unwrap(stream);
                stream.Seek(0, SeekOrigin.Begin);
			}

			// Any envelope flagged Required but missing from the incoming data fails the read,
			// even if the payload itself is readable.
			if (fEnvelopes != null)
			    foreach (var item in fEnvelopes)
				    if (item.Required && !lReadEnvelopes.Contains(item.EnvelopeMarker))
                        throw new Exception(String.Format("Envelope '{0}' is required", item.EnvelopeMarker));

            // The caller, and through ReadFromStream the subclass reader, receives the innermost
            // stream positioned at 0.
            TriggerAfterUnwrapEnvelopes(stream);
            return stream;
        }

		/// <summary>
		/// Each enabled envelope transforms the whole current payload and returns a new stream, so
		/// the output nests in collection order with the last enabled envelope outermost.
		/// </summary>
		protected Stream WrapEnvelopes(Stream stream)
		{
            TriggerBeforeWrapEnvelopes(stream);
            // Unlike UnwrapEnvelopes, this loop uses Enabled rather than Required, and disabled
            // entries are skipped entirely.
            if (fEnvelopes != null)
                foreach (var item in fEnvelopes)
                    if (item.Enabled)
			        {
				        // Rewinding before each wrap lets every envelope see its input from the
				        // first byte, whether that input came from the subclass writer or from the
				        // previous envelope.
				        stream.Seek(0, SeekOrigin.Begin);
				        stream = item.Envelope.Wrap(this, stream);
			        }

            TriggerAfterWrapEnvelopes(stream);
            // The final rewind lets WriteToStream copy the complete wrapped result into the
            // caller's stream.
            stream.Seek(0, SeekOrigin.Begin);
			return stream;
		}

        /// <summary>
        /// All four stream triggers return early without seeking when there is no handler;
        /// otherwise they rewind before the handler runs and again after it, so any reading the
        /// handler does does not move the position for the next step.
        /// </summary>
        protected virtual void TriggerBeforeWrapEnvelopes(Stream stream)
        {
            if (BeforeWrapEnvelopes == null)
                return;
            stream.Seek(0, SeekOrigin.Begin);
            BeforeWrapEnvelopes(this, new StreamOperationEventArgs(stream));
            stream.Seek(0, SeekOrigin.Begin);
        }
        protected virtual void TriggerAfterUnwrapEnvelopes(Stream stream)
        {
            if (AfterUnwrapEnvelopes == null)
                return;
            stream.Seek(0, SeekOrigin.Begin);
            AfterUnwrapEnvelopes(this, new StreamOperationEventArgs(stream));
            stream.Seek(0, SeekOrigin.Begin);
        }
        protected virtual void TriggerAfterWrapEnvelopes(Stream stream)
        {
            if (AfterWrapEnvelopes == null)
                return;
            stream.Seek(0, SeekOrigin.Begin);
            AfterWrapEnvelopes(this, new StreamOperationEventArgs(stream));
            stream.Seek(0, SeekOrigin.Begin);
        }
        protected virtual void TriggerBeforeUnwrapEnvelopes(Stream stream)
        {
            if (BeforeUnwrapEnvelopes == null)
                return;
            stream.Seek(0, SeekOrigin.Begin);
            BeforeUnwrapEnvelopes(this, new StreamOperationEventArgs(stream));
            stream.Seek(0, SeekOrigin.Begin);
        }
        #endregion

        /// <summary>
        /// Selects a message type from the target URI: a root path maps to the empty path, anything
        /// else to its last segment. For a path of /api/bin the segments are "", "api" and "bin",
        /// so "bin" is used; a trailing slash, as in /api/bin/, gives an empty last segment and
        /// therefore the same result as the root.
        /// </summary>
        static public IMessage MessageMatchingTargetUri(Uri uri)
        {
            if (uri.AbsolutePath.Equals("/"))
                return MessageTypeManager.CreateMessageForPath("");

            var segments = uri.AbsolutePath.Split(new char[] { '/' });
            var path = segments[segments.Length - 1];

            return MessageTypeManager.CreateMessageForPath(path);
        }

        /// <summary>
        /// Convenience overload; new Uri throws for strings that are not valid absolute URIs, so
        /// that parsing error reaches the caller.
        /// </summary>
        static public IMessage MessageMatchingTargetUri(string uri)
        {
            return Message.MessageMatchingTargetUri(new Uri(uri));
        }
    }
}
