/*
 * Presents an HTTP API request and its reply as an IMessage for service method invocation. Named
 * text values from the request path, query and headers sit in a dictionary that each scalar read
 * checks first, converting the text with the invariant culture. Names not found there are read
 * from the JSON body, which the constructor loads into an inner JsonMessage wrapped as the params
 * of a request object. Writes go to the inner message, except an ApiResult, which is held aside
 * and then decides the status, content type, Content-Disposition and body. WriteToStream emits
 * that ApiResult, or the first value of the inner root as JSON, or nothing. Dispatcher and
 * initialization members pass through to the inner message, do nothing, or throw
 * NotSupportedException.
 */
using System;
using System.IO;
using BranoMex.SDK.Helpers;
using BranoMex.SDK.Json;
using BranoMex.SDK.Types;
using System.Text;
using System.Globalization;

namespace BranoMex.SDK.Server.HttpApi
{
	public sealed class ApiMessage : IApiMessage
	{
		private const string ExceptionUnsupportedParameterType = "Parameter {0} cannot be mapped. Type not supported: {1}";

		/// <summary>
		/// The body becomes the params member of a request envelope so the inner JsonMessage can
		/// read it: {"id":5} is loaded as {"method":"Placeholder","params": {"id":5}}.
		/// </summary>
		private const string JsonWrapperBegin = "{\"method\":\"Placeholder\",\"params\": ";
		private const string JsonWrapperEnd = "}";

		/// <summary>
		/// Used for a missing or empty body, so the envelope still holds well-formed JSON with an
		/// empty params object.
		/// </summary>
		private const string JsonEmpty = "{}";

		/// <summary>
		/// Text values keyed by parameter name. Lookups use the dictionary's own comparer, which
		/// for the dictionary built by ApiRequestParser is case-sensitive.
		/// </summary>
		private readonly System.Collections.Generic.IDictionary<string, string> _requestParameters;
		private readonly BranoMex.SDK.JsonMessage _internalMessage;
		/// <summary>
		/// Set by Write when the method produces an ApiResult; while it is null, the status,
		/// content type and body come from the inner message.
		/// </summary>
		private ApiResult _resultObject;

		public ApiMessage(string serviceName, string methodName, System.Collections.Generic.IDictionary<string, string> requestParameters, string jsonParameters)
		{
			// InterfaceName and MessageName come from the route; ApiInvoker uses the first to find
			// the service, and ServiceInfo uses the second to find the method invoker.
			this.MessageName = methodName;
			this.InterfaceName = serviceName;

			_requestParameters = requestParameters;

			_internalMessage = new BranoMex.SDK.JsonMessage();
			_internalMessage.Indent = false;
			_internalMessage.WrapResult = false;
			_internalMessage.IncludeTypeName = false;
			_internalMessage.IncludeMessageVersion = false;

			_resultObject = null;

			LoadJsonParameters(jsonParameters);
		}

		#region Internal members

		/// <summary>
		/// Runs once from the constructor, so an exception while reading the wrapped JSON leaves
		/// the constructor and the request fails before any method runs.
		/// </summary>
		private void LoadJsonParameters(string json)
		{
			if (string.IsNullOrEmpty(json))
			{
				json = JsonEmpty;
			}

			var content = JsonWrapperBegin + json + JsonWrapperEnd;
			Stream stream = new MemoryStream(BinHelpers.Utf8StringToBuffer(content));
			_internalMessage.ReadFromStream(stream);
		}

		#endregion


		#region IRawMessage members

		/// <summary>
		/// True only when no ApiResult was written and the root either holds nothing or has JSON
		/// null as its first value; ApiInvoker then sends the status alone.
		/// </summary>
		public bool IsEmpty
		{
			get
			{
				return _resultObject == null
					&& (_internalMessage.RootObject.Count == 0 || _internalMessage.RootObject.GetValue(0) is JsonNull);
			}
		}

		/// <summary>
		/// -1 means there is no ApiResult; ApiInvoker uses only values above zero and otherwise
		/// falls back to the route's code.
		/// </summary>
		public int HttpStatusCode
		{
			get
			{
				return _resultObject == null ? -1 : (int)_resultObject.HttpStatusCode;
			}
		}

		public string ContentType
		{
			get
			{
                // Follows the same source as the body WriteToStream emits: the ApiResult's type
                // when there is one, else the inner message's.
                return _resultObject == null
                    ? _internalMessage.ContentType
                    : _resultObject.ContentType;
			}
		}

		public string ContentDisposition
		{
			get
			{
				// Only an ApiResult can supply Content-Disposition; null makes ApiInvoker skip
				// that header.
				return _resultObject == null ? null : _resultObject.ContentDisposition;
			}
		}

		#endregion


		#region IHasDispatcher members

		public void Dispose()
		{
			_internalMessage.Dispose();
		}

		public void InitializeRequestMessage(IChannel channel, string interfaceName, string messageName)
		{
			_internalMessage.InitializeRequestMessage(channel, interfaceName, messageName);
		}

		public void InitializeRequestMessage(IChannel channel, string libraryName, string interfaceName, string messageName)
		{
            _internalMessage.InitializeRequestMessage(channel, libraryName, interfaceName, messageName);
		}

		public void InitializeResponseMessage(IChannel channel, string interfaceName, string messageName)
		{
			_internalMessage.InitializeResponseMessage(channel, interfaceName, messageName);
		}

		public void InitializeResponseMessage(IChannel channel, string libraryName, string interfaceName, string messageName)
		{
			_internalMessage.InitializeResponseMessage(channel, libraryName, interfaceName, messageName);
		}

		public void InitializeMessage(IChannel channel, string interfaceName, string messageName, MessageType messageType)
		{
            _internalMessage.InitializeMessage(channel, interfaceName, messageName, messageType);
		}

		public void InitializeMessage(IChannel channel, string libraryName, string interfaceName, string messageName, MessageType messageType)
		{
			_internalMessage.InitializeMessage(channel, libraryName, interfaceName, messageName, messageType);
		}

        public void InitializeMessageEx(IChannel channel, MessageType messageType)
        {
            _internalMessage.InitializeMessageEx(channel, messageType);
        }

		public void InitializeExceptionMessage(IChannel channel, string interfaceName, string messageName, Exception e)
		{
			_internalMessage.InitializeExceptionMessage(channel, interfaceName, messageName, e);
		}

		public void InitializeExceptionMessage(IChannel channel, string libraryName, string interfaceName, string messageName, Exception e)
		{
			_internalMessage.InitializeExceptionMessage(channel, libraryName, interfaceName, messageName, e);
		}

		public void InitializeEventMessage(IChannel channel, string interfaceName, string messageName)
		{
			throw new NotSupportedException();
		}

		public void InitializeEventMessage(IChannel channel, string libraryName, string interfaceName, string messageName)
		{
			throw new NotSupportedException();
		}

		#endregion


        #region IDispatcher members

		/// <summary>
		/// These dispatcher hooks are empty; the request content arrives through the constructor's
		/// arguments instead.
		/// </summary>
		public void InitializeRead(IChannel channel)
        {
        }

        public void SetAttributes(IChannel channel, string[] names, string[] values)
        {
        }

        public void ClearAttributes(IChannel channel)
        {
        }

        public void InitializeRequest(IRequest channel)
        {
        }

        public void FinalizeRequest(IRequest channel)
        {
        }

        public void FinalizeMessage()
        {
            _internalMessage.FinalizeMessage();
		}

		public void Clear()
		{
        }
        #endregion


        #region IMessage members

		public string DefaultDispatcherName
		{
			get
			{
				return "api";
			}
		}

        public bool Validate(string content)
        {
            return _internalMessage.Validate(content);
        }

        public IMessage Clone()
        {
            throw new NotSupportedException();
        }

		public string MessageName { get; private set; }

		public string InterfaceName { get; private set; }

        public Guid ClientID { get; set; }

        public MessageType MessageType { get; set; }

        public Serializer SerializerInstance
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Three outcomes in order: nothing when IsEmpty is true, the ApiResult's own SaveToStream
        /// output when one was written, otherwise the first root value serialized as JSON without
        /// the envelope and written as UTF-8.
        /// </summary>
        public void WriteToStream(Stream stream)
        {
			if (this.IsEmpty)
			{
				return;
			}
			
			if (_resultObject != null)
			{
				_resultObject.SaveToStream(stream);
				return;
			}
			
            var responseText = new StringBuilder();
            var writer = new JsonWriter(responseText, false);

			var root = _internalMessage.RootObject.GetValue(0);
			root.Serialize(writer);

            var outputJson = responseText.ToString();
            StreamHelpers.Utf8StringToStream(outputJson, stream);
        }

        /// <summary>
        /// Ignores the stream, since the request was already loaded from the constructor's
        /// arguments.
        /// </summary>
        public void ReadFromStream(Stream stream)
        {
        }

        public Stream GetStream()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// An ApiResult is kept instead of written, and a later ApiResult replaces an earlier one;
        /// every other value goes to the inner message.
        /// </summary>
        public void Write(string name, object value, Type type, StreamingFormat format)
        {
			var answer = value as ApiResult;
			if (answer != null)
			{
				_resultObject = answer;
				return;
			}

			_internalMessage.Write(name, value, type, format);
        }

        /// <summary>
        /// Dictionary values win over the body, with no fallback to the body once the name is
        /// found. Text converts by exact type: "42" as int gives 42, and "1.5" as double gives 1.5
        /// whatever the server culture. A bool goes through ParseBoolean, a Guid through its
        /// constructor, and an enum by case-sensitive name or by numeric text such as "2".
        /// Malformed text like "abc" throws FormatException, an out-of-range number throws
        /// OverflowException, and a type outside this list throws NotSupportedException naming both
        /// the parameter and the type.
        /// </summary>
        public object Read(string name, Type type, StreamingFormat format)
        {
			string asText;
			if (!_requestParameters.TryGetValue(name, out asText))
			{
				return _internalMessage.Read(name, type, format);
			}

			if (type == typeof(string))
			{
				return asText;
			}

			if (type == typeof(int))
			{
				return Convert.ToInt32(asText, CultureInfo.InvariantCulture);
			}

			if (type == typeof(long))
			{
				return Convert.ToInt64(asText, CultureInfo.InvariantCulture);
			}

			if (type == typeof(double))
			{
				return Convert.ToDouble(asText, CultureInfo.InvariantCulture);
			}

			if (type == typeof(decimal))
			{
				return Convert.ToDecimal(asText, CultureInfo.InvariantCulture);
			}

			if (type == typeof(Guid))
			{
				return new Guid(asText);
			}

			if (type == typeof(bool))
			{
				return ParseBoolean(asText);
			}

			if (type.IsEnum)
			{
				return Enum.Parse(type, asText, false);
			}

			throw new NotSupportedException(string.Format(ExceptionUnsupportedParameterType, name, type));
        }

        public void WriteInt32(string name, int value)
        {
			_internalMessage.WriteInt32(name, value);
        }

        /// <summary>
        /// Each typed Read method follows the same pattern: dictionary text first, converted as in
        /// Read, then the inner message.
        /// </summary>
        public int ReadInt32(string name)
        {
			string asText;
			if (_requestParameters.TryGetValue(name, out asText))
			{
				return Convert.ToInt32(asText, CultureInfo.InvariantCulture);
			}

			return _internalMessage.ReadInt32(name);
        }

        public void WriteInt64(string name, long value)
        {
			_internalMessage.WriteInt64(name, value);
        }

        public long ReadInt64(string name)
        {
			string asText;
			if (_requestParameters.TryGetValue(name, out asText))
			{
				return Convert.ToInt64(asText, CultureInfo.InvariantCulture);
			}

			return _internalMessage.ReadInt64(name);
        }

        public void WriteAnsiString(string name, string value)
        {
			_internalMessage.WriteAnsiString(name, value);
        }

        public string ReadAnsiString(string name)
        {
			string asText;
			if (_requestParameters.TryGetValue(name, out asText))
			{
				return asText;
			}

			return _internalMessage.ReadAnsiString(name);
        }

        public void WriteWideString(string name, string value)
        {
			_internalMessage.WriteWideString(name, value);
        }

        public string ReadWideString(string name)
        {
			string asText;
			if (_requestParameters.TryGetValue(name, out asText))
			{
				return asText;
			}

			return _internalMessage.ReadWideString(name);
        }

        public void WriteUtf8String(string name, string value)
        {
			_internalMessage.WriteUtf8String(name, value);
        }

        public string ReadUtf8String(string name)
        {
			string asText;
			if (_requestParameters.TryGetValue(name, out asText))
			{
				return asText;
			}

			return _internalMessage.ReadUtf8String(name);
        }

        public void WriteBoolean(string name, bool value)
        {
			_internalMessage.WriteBoolean(name, value);
        }

        public bool ReadBoolean(string name)
        {
			string asText;
			if (_requestParameters.TryGetValue(name, out asText))
			{
				return ParseBoolean(asText);
			}

			return _internalMessage.ReadBoolean(name);
        }

        public void WriteDateTime(string name, DateTime value)
        {
			_internalMessage.WriteDateTime(name, value);
        }

        /// <summary>
        /// Reads only the body; a path, query or header value of the same name is not consulted.
        /// </summary>
        public DateTime ReadDateTime(string name)
        {
			return _internalMessage.ReadDateTime(name);
        }

        public void WriteDecimal(string name, decimal value)
        {
			_internalMessage.WriteDecimal(name, value);
        }

        public decimal ReadDecimal(string name)
        {
			string asText;
			if (_requestParameters.TryGetValue(name, out asText))
			{
				return Convert.ToDecimal(asText, CultureInfo.InvariantCulture);
			}

			return _internalMessage.ReadDecimal(name);
        }

        public void WriteDouble(string name, double value)
        {
			_internalMessage.WriteDouble(name, value);
        }

        public double ReadDouble(string name)
        {
			string asText;
			if (_requestParameters.TryGetValue(name, out asText))
			{
				return Convert.ToDouble(asText, CultureInfo.InvariantCulture);
			}

			return _internalMessage.ReadDouble(name);
        }

        public void WriteVariant(string name, object value)
        {
			_internalMessage.WriteVariant(name, value);
        }

        /// <summary>
        /// Reads only the body, like ReadDateTime.
        /// </summary>
        public object ReadVariant(string name)
        {
			return _internalMessage.ReadVariant(name);
        }

        public void WriteEnum(string name, Enum value)
        {
			_internalMessage.WriteEnum(name, value);
        }

        /// <summary>
        /// An unknown or wrongly cased name makes Enum.Parse throw ArgumentException; numeric text
        /// is accepted.
        /// </summary>
        public Enum ReadEnum(string name, Type type)
        {
			string asText;
			if (_requestParameters.TryGetValue(name, out asText))
			{
				return Enum.Parse(type, asText, false) as Enum;
			}

			return _internalMessage.ReadEnum(name, type);
        }

        public void WriteCurrency(string name, decimal value)
        {
			_internalMessage.WriteCurrency(name, value);
        }

        public decimal ReadCurrency(string name)
        {
			string asText;
			if (_requestParameters.TryGetValue(name, out asText))
			{
				return Convert.ToDecimal(asText, CultureInfo.InvariantCulture);
			}

			return _internalMessage.ReadCurrency(name);
        }

        public void WriteGuid(string name, Guid value)
        {
			_internalMessage.WriteGuid(name, value);
        }

        /// <summary>
        /// The text must be in a format the Guid constructor accepts; otherwise it throws
        /// FormatException.
        /// </summary>
        public Guid ReadGuid(string name)
        {
			string asText;
			if (_requestParameters.TryGetValue(name, out asText))
			{
				return new Guid(asText);
			}

			return _internalMessage.ReadGuid(name);
        }

        public void WriteXml(string name, System.Xml.XmlNode value)
        {
			_internalMessage.WriteXml(name, value);
        }

        /// <summary>
        /// Reads only the body; the dictionary is not consulted.
        /// </summary>
        public System.Xml.XmlNode ReadXml(string name)
        {
			return _internalMessage.ReadXml(name);
        }

        public Exception ReadException()
        {
			return _internalMessage.ReadException();
        }

        public void WriteException(Exception exception)
        {
			_internalMessage.WriteException(exception);
        }

		#endregion


		#region Nullable values and parameter mapping (IMessage)

		// A value given in the path, query or headers is read as its plain type; otherwise the
		// JSON body gives it, where null stays null.

		bool IMessage.CanRemapParameters()
		{
			// Parameter remapping and output-parameter checks are left entirely to the inner
			// message.
			return ((IMessage)_internalMessage).CanRemapParameters();
		}

		void IMessage.RemapParameters(string[] parameters)
		{
			((IMessage)_internalMessage).RemapParameters(parameters);
		}

		void IMessage.CheckForOutputParameters()
		{
			((IMessage)_internalMessage).CheckForOutputParameters();
		}

		public void WriteNullableInt32(string name, int? value)
		{
			_internalMessage.WriteNullableInt32(name, value);
		}

		/// <summary>
		/// Presence decides, not the value. A name in the dictionary always yields a result, so
		/// "?id=" sends empty text to Convert.ToInt32, which throws FormatException rather than
		/// returning null.
		/// </summary>
		public int? ReadNullableInt32(string name)
		{
			if (_requestParameters.ContainsKey(name))
			{
				return ReadInt32(name);
			}

			return _internalMessage.ReadNullableInt32(name);
		}

		public void WriteNullableInt64(string name, long? value)
		{
			_internalMessage.WriteNullableInt64(name, value);
		}

		public long? ReadNullableInt64(string name)
		{
			if (_requestParameters.ContainsKey(name))
			{
				return ReadInt64(name);
			}

			return _internalMessage.ReadNullableInt64(name);
		}

		public void WriteNullableBoolean(string name, bool? value)
		{
			_internalMessage.WriteNullableBoolean(name, value);
		}

		public bool? ReadNullableBoolean(string name)
		{
			if (_requestParameters.ContainsKey(name))
			{
				return ReadBoolean(name);
			}

			return _internalMessage.ReadNullableBoolean(name);
		}

		public void WriteNullableDateTime(string name, DateTime? value)
		{
			_internalMessage.WriteNullableDateTime(name, value);
		}

		public DateTime? ReadNullableDateTime(string name)
		{
			if (_requestParameters.ContainsKey(name))
			{
				return ReadDateTime(name);
			}

			return _internalMessage.ReadNullableDateTime(name);
		}

		public void WriteNullableDecimal(string name, decimal? value)
		{
			_internalMessage.WriteNullableDecimal(name, value);
		}

		public decimal? ReadNullableDecimal(string name)
		{
			if (_requestParameters.ContainsKey(name))
			{
				return ReadDecimal(name);
			}

			return _internalMessage.ReadNullableDecimal(name);
		}

		public void WriteNullableDouble(string name, double? value)
		{
			_internalMessage.WriteNullableDouble(name, value);
		}

		public double? ReadNullableDouble(string name)
		{
			if (_requestParameters.ContainsKey(name))
			{
				return ReadDouble(name);
			}

			return _internalMessage.ReadNullableDouble(name);
		}

		public void WriteNullableCurrency(string name, decimal? value)
		{
			_internalMessage.WriteNullableCurrency(name, value);
		}

		public decimal? ReadNullableCurrency(string name)
		{
			if (_requestParameters.ContainsKey(name))
			{
				return ReadCurrency(name);
			}

			return _internalMessage.ReadNullableCurrency(name);
		}

		public void WriteNullableGuid(string name, Guid? value)
		{
			_internalMessage.WriteNullableGuid(name, value);
		}

		public Guid? ReadNullableGuid(string name)
		{
			if (_requestParameters.ContainsKey(name))
			{
				return ReadGuid(name);
			}

			return _internalMessage.ReadNullableGuid(name);
		}

		public void WriteNullableEnum(string name, Enum value)
		{
			_internalMessage.WriteNullableEnum(name, value);
		}

		public Enum ReadNullableEnum(string name, Type type)
		{
			if (_requestParameters.ContainsKey(name))
			{
				return ReadEnum(name, type);
			}

			return _internalMessage.ReadNullableEnum(name, type);
		}

		#endregion

		#region value converter

		/// <summary>
		/// Case-insensitive: "TRUE" and "1" give true, while null, empty, "0", "yes" or "on" give
		/// false, and no input throws.
		/// </summary>
		private static bool ParseBoolean(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return false;
			}

			value = value.ToLowerInvariant();
			return value == "true" || value == "1";
		}

		#endregion
	}

}
