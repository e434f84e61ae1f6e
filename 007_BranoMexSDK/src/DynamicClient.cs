/*
 * Describes parameters for dynamically built remote requests, and a component that asks a remote
 * service for its service information. DynamicRequestParameter stores a name, a data type name, a
 * direction and a value, and works out its runtime Type and streaming format from the type name on
 * every read. RemoteService holds a message template, a client channel and a service name. These
 * are set directly, or from a server URI by picking a message and a channel that match it.
 * QueryServiceInfo clones the template, builds and dispatches a QueryServiceInfo request, and
 * returns the binary result as a stream, so the message and channel must be set first.
 */
namespace BranoMex.SDK
{
    #region Using directives

    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Security.AccessControl;
    using System.Timers;
    using System.Drawing;
    using System.Linq.Expressions;

    using BranoMex.SDK.Types;

    #endregion

    /// <summary>
    /// A plain data holder; the parameterless constructor leaves every field null or default, so
    /// properties can be filled in afterwards.
    /// </summary>
    public class DynamicRequestParameter
    {
        public DynamicRequestParameter()
        {
            
        }
        public DynamicRequestParameter(string name, string dataTypeName, ParameterDirection direction)
        {
            this.name = name;
            this.dataTypeName = dataTypeName;
            this.direction = direction;
        }

        /// <summary>
        /// Chains to the three-argument constructor so name, type name and direction are set the
        /// same way before the value is stored.
        /// </summary>
        public DynamicRequestParameter(string name, string dataTypeName, ParameterDirection direction, object value)
            : this(name, dataTypeName, direction)
        {
            this.value = value;
        }

        string name;
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        string dataTypeName;
        [TypeConverter("BranoMex.SDK.Designtime.DynamicRequestDataTypeNameTypeConverter, BranoMex.SDK.DesignTime, Version=10.0.0.1623, Culture=neutral, PublicKeyToken=3df3cad1b7aa5098")]
        public string DataTypeName
        {
            get { return dataTypeName; }
            set { dataTypeName = value; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public Type DataType
        {
            // Looked up through TypeManager on each access, so a change to DataTypeName shows at
            // once; it is hidden from designers and serialization because it is wholly derived.
            get { return TypeManager.FindAnyType(dataTypeName); }
        }

        ParameterDirection direction;
        public ParameterDirection Direction
        {
            get { return direction; }
            set { direction = value; }
        }

        object value;
        public object Value
        {
            get { return this.value; }
            set { this.value = value; }
        }

        /// <summary>
        /// Back-reference to the owning collection; nothing here sets it, so it stays null until it
        /// is assigned from outside.
        /// </summary>
        DynamicRequestParameterCollection collection;
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DynamicRequestParameterCollection Collection
        {
            get { return collection; }
            set { collection = value; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public StreamingFormat StreamingFormat
        {
            // Like DataType, this is computed from dataTypeName on every read.
            get { return BranoMex.SDK.Helpers.VariantHelpers.GetStreamingFormat(dataTypeName); }
        }

        public override string ToString()
        {
            // For example, name "Count" with type name "Int32" gives "Count: Int32".
            return String.Format("{0}: {1}", name, dataTypeName);
        }
    }

    [ToolboxBitmap(typeof(RemoteService), "Glyphs.RemoteService.bmp")]
    public class RemoteService : System.ComponentModel.Component, IRemoteService
    {
        public RemoteService()
        {
        }

        public RemoteService(System.ComponentModel.IContainer container)
        {
        }

        public RemoteService(IMessage message, IClientChannel channel, bool cloneMessage, string serviceName)
        {
            this.message = message;
            this.channel = channel;
            this.cloneMessage = cloneMessage;
            this.serviceName = serviceName;
        }

        /// <summary>
        /// The message and the channel come from the same URI, so the pair matches the target
        /// server.
        /// </summary>
        public RemoteService(string serverUri, bool cloneMessage, string serviceName)
            : this(BranoMex.SDK.Message.MessageMatchingTargetUri(serverUri), ClientChannel.ChannelMatchingTargetUri(serverUri), cloneMessage, serviceName)
        {
        }

        IMessage message;
        public IMessage Message
        {
            get { return message; }
            set { message = value; }
        }

        IClientChannel channel;
        public IClientChannel Channel
        {
            get { return channel; }
            set { channel = value; }
        }

        bool cloneMessage;
        [DefaultValue(false)]
        public bool CloneMessage
        {
            get { return cloneMessage; }
            set { cloneMessage = value; }
        }

        string serviceName;
        [TypeConverter("BranoMex.SDK.Designtime.RemoteServiceServiceNameTypeConverter, BranoMex.SDK.DesignTime, Version=10.0.0.1623, Culture=neutral, PublicKeyToken=3df3cad1b7aa5098")]
        public string ServiceName
        {
            get { return serviceName; }
            set { serviceName = value; }
        }

        Stream IRemoteService.QueryServiceInfo()
        {
            // Working on a clone leaves the configured template untouched, and the using block
            // disposes the request once the result has been read.
            using (IMessage request = message.Clone())
            {
                // Copies the template's ClientID onto the clone, so the request carries the same
                // client identity.
                request.ClientID = this.message.ClientID;

                // Reading the field once means the same channel both initializes and dispatches
                // the request, even if Channel is reassigned in between.
                IClientChannel channel = this.channel;
                // A null message or channel throws before anything is sent.
                request.InitializeMessage(channel, this.serviceName, "", MessageType.QueryServiceInfo);
                // Initialize, finalize, dispatch and read must run in this order, because the
                // reply is read from the same request object after Dispatch.
                request.FinalizeMessage();
                channel.Dispatch(request);
                // The "Result" value is read as Binary and returned as the method's Stream.
                return (Binary)request.Read("Result", typeof(Binary), StreamingFormat.Default);
            }
        }
    }
}
