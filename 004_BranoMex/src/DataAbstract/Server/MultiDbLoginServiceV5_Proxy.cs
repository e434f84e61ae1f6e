/*
 * Blocking client proxy for the V5 multi-database login interface, adding calls that return the
 * server's connection names and its default connection name to the inherited login call. Each call
 * takes a message, addresses it to the DataAbstract4 service with ActiveInterfaceName and the
 * method name, dispatches it synchronously on the client channel, reads Result from that same
 * message, and clears it in a finally block.
 */
using System;
using BranoMex.SDK;
using BranoMex.SDK.Types;

namespace BranoMex.DataAbstract.Server
{
    public class MultiDbLoginServiceV5_Proxy : MultiDbLoginService_Proxy, IMultiDbLoginServiceV5
    {
	    public MultiDbLoginServiceV5_Proxy(IMessage aMessage, IClientChannel aClientChannel) : base(aMessage, aClientChannel) {}
	    public MultiDbLoginServiceV5_Proxy(IMessage aMessage, IClientChannel aClientChannel, String anInterfaceName) : base(aMessage, aClientChannel, anInterfaceName) {}
	    public MultiDbLoginServiceV5_Proxy(IRemoteService aRemoteService) : base(aRemoteService) {}
	    public MultiDbLoginServiceV5_Proxy(IRemoteService aRemoteService, String anInterfaceName) : base(aRemoteService, anInterfaceName) {}
	    public MultiDbLoginServiceV5_Proxy(Uri anUri) : base(anUri) {}
	    public MultiDbLoginServiceV5_Proxy(String aUrl) : base(aUrl) {}

	    /// <summary>
	    /// Replaces the inherited MultiDbLoginService name with the V5 interface name.
	    /// </summary>
	    public override string InterfaceName { get { return "MultiDbLoginServiceV5"; }} 

        public virtual String[] GetConnectionNames()
        {
           	IMessage ___local_message = ___GetMessage();
            try {
                ___local_message.InitializeRequestMessage(ClientChannel as IChannel, "DataAbstract4", ActiveInterfaceName, "GetConnectionNames");
                ___local_message.FinalizeMessage();
                // Dispatch returns only after the reply is back, because the next line reads
                // Result from this same message object.
                ClientChannel.Dispatch(___local_message);
                 String[] ___result = (String[]) ___local_message.Read("Result", typeof(String[]), StreamingFormat.Utf8String);
                 return ___result;
             } finally {
                // The message is cleared whether the call returns or throws, so a failed dispatch
                // does not leave it in use.
                ___ClearMessage(___local_message);
            }
        }

        public virtual String GetDefaultConnectionName()
        {
           	IMessage ___local_message = ___GetMessage();
            try {
                ___local_message.InitializeRequestMessage(ClientChannel as IChannel, "DataAbstract4", ActiveInterfaceName, "GetDefaultConnectionName");
                ___local_message.FinalizeMessage();
                ClientChannel.Dispatch(___local_message);
                 // Result is read as one UTF-8 string in the same way the connection-name array is
                 // read above.
                 String ___result = ___local_message.ReadUtf8String("Result");
                 return ___result;
             } finally {
                ___ClearMessage(___local_message);
            }
        }
    }
}
