namespace BranoMex.SDK
{
    using System;

    /// <summary>
    /// Base of the generated client proxies: holds the message and channel a call goes through
    /// and the interface name it is sent to. Older generated code uses the __-prefixed members,
    /// newer code the plain ones; both lead to the same state.
    /// </summary>
    public abstract class Proxy : IROService
    {
        private readonly IMessage fMessage;
        private readonly IClientChannel fClientChannel;
        private readonly IRemoteService fRemoteService;
        private readonly string fOverrideInterfaceName;

        protected Proxy(IMessage message, IClientChannel clientChannel)
            : this(message, clientChannel, null)
        {
        }

        protected Proxy(IMessage message, IClientChannel clientChannel, string overrideInterfaceName)
        {
            fMessage = message;
            fClientChannel = clientChannel;
            fOverrideInterfaceName = overrideInterfaceName;
        }

        protected Proxy(IRemoteService remoteService)
            : this(remoteService, null)
        {
        }

        protected Proxy(IRemoteService remoteService, string overrideInterfaceName)
        {
            fRemoteService = remoteService;
            fOverrideInterfaceName = overrideInterfaceName;
        }

        /// <summary>Message format and channel both chosen from the server's URI.</summary>
        protected Proxy(Uri uri)
            : this(BranoMex.SDK.Message.MessageMatchingTargetUri(uri), BranoMex.SDK.ClientChannel.ChannelMatchingTargetUri(uri))
        {
        }

        protected Proxy(string url)
            : this(new Uri(url))
        {
        }

        /// <summary>The interface name of the service; generated proxies override this or __GetInterfaceName.</summary>
        public virtual string InterfaceName
        {
            get { return __GetInterfaceName(); }
        }

        protected virtual string __GetInterfaceName()
        {
            return null;
        }

        /// <summary>The name calls are sent to: the one given to the constructor, else InterfaceName.</summary>
        public string ActiveInterfaceName
        {
            get { return String.IsNullOrEmpty(fOverrideInterfaceName) ? InterfaceName : fOverrideInterfaceName; }
        }

        protected string __GetActiveInterfaceName()
        {
            return ActiveInterfaceName;
        }

        public IClientChannel ClientChannel
        {
            get { return fRemoteService != null ? fRemoteService.Channel : fClientChannel; }
        }

        protected IClientChannel __ClientChannel
        {
            get { return ClientChannel; }
        }

        protected IMessage __Message
        {
            get { return fRemoteService != null ? fRemoteService.Message : fMessage; }
        }

        /// <summary>
        /// The message one call uses: a clone when the remote service asks for cloned messages,
        /// else the shared message. Clones carry the shared message's client ID, given once, so
        /// all calls belong to one session, as DynamicRequest's do.
        /// </summary>
        protected IMessage ___GetMessage()
        {
            if (fRemoteService != null && fRemoteService.CloneMessage)
            {
                if (fRemoteService.Message.ClientID == Guid.Empty)
                    fRemoteService.Message.ClientID = Guid.NewGuid();
                return fRemoteService.Message.Clone();
            }
            return __Message;
        }

        protected IMessage __GetMessage()
        {
            return ___GetMessage();
        }

        /// <summary>Clears the message after a call, and disposes it when it was a clone.</summary>
        protected void ___ClearMessage(IMessage message)
        {
            message.Clear();
            if (message != __Message)
                message.Dispose();
        }
    }

    /// <summary>Base of the generated asynchronous proxies (Begin/End pairs over AsyncDispatch).</summary>
    public abstract class AsyncProxy : Proxy, IROService_Async
    {
        protected AsyncProxy(IMessage message, IClientChannel clientChannel) : base(message, clientChannel) { }
        protected AsyncProxy(IMessage message, IClientChannel clientChannel, string overrideInterfaceName) : base(message, clientChannel, overrideInterfaceName) { }
        protected AsyncProxy(IRemoteService remoteService) : base(remoteService) { }
        protected AsyncProxy(IRemoteService remoteService, string overrideInterfaceName) : base(remoteService, overrideInterfaceName) { }
        protected AsyncProxy(Uri uri) : base(uri) { }
        protected AsyncProxy(string url) : base(url) { }
    }
}
