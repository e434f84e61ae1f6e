/*
 * Declares the contract for a message object. The message is first initialized for a channel as a
 * request, response, event or exception. It is then filled or read through named, typed fields and
 * moved to and from a stream. Each data type has a Write method paired with a Read method that
 * uses the same name key, and most types also have a nullable pair. The interface extends
 * IDisposable, so instances can be released through Dispose or a using block.
 */
namespace BranoMex.SDK
{
    using System;
    using System.IO;
    using System.Xml;

    public interface IMessage : IDisposable
    {
        /// <summary>
        /// Each Initialize kind comes in two overloads, and the second one also takes a libraryName
        /// before the interface and message names.
        /// </summary>
        void InitializeRequestMessage(IChannel channel, string interfaceName, string messageName);
        void InitializeRequestMessage(IChannel channel, string libraryName, string interfaceName, string messageName);
        void InitializeResponseMessage(IChannel channel, string interfaceName, string messageName);
        void InitializeResponseMessage(IChannel channel, string libraryName, string interfaceName, string messageName);
        /// <summary>
        /// The generic InitializeMessage forms take the MessageType as an argument, while the other
        /// forms carry the kind in their method name.
        /// </summary>
        void InitializeMessage(IChannel channel, string interfaceName, string messageName, MessageType messageType);
        void InitializeMessage(IChannel channel, string libraryName, string interfaceName, string messageName, MessageType messageType);
        /// <summary>
        /// The exception overloads take the Exception object in addition to the naming arguments.
        /// </summary>
        void InitializeExceptionMessage(IChannel channel, string interfaceName, string messageName, Exception exception);
        void InitializeExceptionMessage(IChannel channel, string libraryName, string interfaceName, string messageName, Exception exception);
        void InitializeEventMessage(IChannel channel, string interfaceName, string messageName);
        void InitializeEventMessage(IChannel channel, string libraryName, string interfaceName, string messageName);
        /// <summary>
        /// InitializeMessageEx and InitializeRead take only the channel, with no interface or
        /// message names.
        /// </summary>
        void InitializeMessageEx(IChannel channel, MessageType messageType);
        void InitializeRead(IChannel channel);
        /// <summary>
        /// Attribute names and values are passed as two separate string arrays.
        /// </summary>
        void SetAttributes(IChannel channel, string[] names, string[] values);
        void ClearAttributes(IChannel channel);
        /// <summary>
        /// InitializeRequest and FinalizeRequest take an IRequest rather than an IChannel.
        /// </summary>
        void InitializeRequest(IRequest channel);
        void FinalizeRequest(IRequest channel);
        void FinalizeMessage();
        void Clear();
        /// <summary>
        /// This query returns a bool and is separate from RemapParameters, which takes a string
        /// array.
        /// </summary>
        bool CanRemapParameters();
        void RemapParameters(string[] parameters);
        void CheckForOutputParameters();
        string DefaultDispatcherName { get; }
        bool Validate(string content);
        /// <summary>
        /// Clone returns an IMessage, so the copy is itself disposable and is used through the same
        /// contract.
        /// </summary>
        IMessage Clone();

        #region Properties

        string MessageName { get; }
        string InterfaceName { get; }
        /// <summary>
        /// ClientID is the only property in this group with a setter.
        /// </summary>
        Guid ClientID { get; set; }
        MessageType MessageType { get; }
        string ContentType { get; }
        Serializer SerializerInstance { get; }
        #endregion

        #region Serialization

        /// <summary>
        /// WriteToStream and ReadFromStream work on a Stream the caller supplies, while GetStream
        /// returns a Stream.
        /// </summary>
        void WriteToStream(Stream stream);
        void ReadFromStream(Stream stream);
        Stream GetStream();
        #endregion

        #region Write/Read

        /// <summary>
        /// The general pair takes the value's Type and a StreamingFormat, and Read returns Object,
        /// so callers cast the result.
        /// </summary>
        void Write(string name, Object value, Type type, StreamingFormat format);
        Object Read(string name, Type type, StreamingFormat format);

        void WriteInt32(string name, Int32 value);
        Int32 ReadInt32(string name);

        void WriteNullableInt32(string name, Int32? value);
        Nullable<Int32> ReadNullableInt32(string name);

        void WriteInt64(string name, Int64 value);
        Int64 ReadInt64(string name);

        void WriteNullableInt64(string name, Int64? value);
        Nullable<Int64> ReadNullableInt64(string name);

        void WriteAnsiString(string name, string value);
        string ReadAnsiString(string name);

        void WriteWideString(string name, string value);
        string ReadWideString(string name);

        void WriteUtf8String(string name, string value);
        string ReadUtf8String(string name);

        void WriteBoolean(string name, bool value);
        bool ReadBoolean(string name);

        void WriteNullableBoolean(string name, bool? value);
        Nullable<bool> ReadNullableBoolean(string name);

        void WriteDateTime(string name, DateTime value);
        DateTime ReadDateTime(string name);

        void WriteNullableDateTime(string name, DateTime? value);
        Nullable<DateTime> ReadNullableDateTime(string name);

        void WriteDecimal(string name, Decimal value);
        Decimal ReadDecimal(string name);

        void WriteNullableDecimal(string name, Decimal? value);
        Nullable<Decimal> ReadNullableDecimal(string name);

        void WriteDouble(string name, Double value);
        Double ReadDouble(string name);

        void WriteNullableDouble(string name, Double? value);
        Nullable<Double> ReadNullableDouble(string name);

        void WriteVariant(string name, object value);
        object ReadVariant(string name);

        /// <summary>
        /// ReadEnum needs the concrete enum Type because the declared return type is the base Enum.
        /// The nullable pair also uses Enum, which as a reference type can hold null.
        /// </summary>
        void WriteEnum(string name, Enum value);
        Enum ReadEnum(string name, Type type);

        void WriteNullableEnum(string name, Enum value);
        Enum ReadNullableEnum(string name, Type type);

        /// <summary>
        /// Currency values are Decimal, like the Decimal pair, but go through their own methods.
        /// </summary>
        void WriteCurrency(string name, Decimal value);
        Decimal ReadCurrency(string name);

        void WriteNullableCurrency(string name, Decimal? value);
        Decimal? ReadNullableCurrency(string name);

        void WriteGuid(string name, Guid value);
        Guid ReadGuid(string name);

        void WriteNullableGuid(string name, Guid? value);
        Guid? ReadNullableGuid(string name);

        /// <summary>
        /// XML fields are passed and returned as XmlNode values.
        /// </summary>
        void WriteXml(string name, XmlNode value);
        XmlNode ReadXml(string name);

        #endregion

        #region Exceptions

        /// <summary>
        /// Unlike the field methods, the exception pair takes no name key.
        /// </summary>
        Exception ReadException();
        void WriteException(Exception exception);
        #endregion
    }
}
