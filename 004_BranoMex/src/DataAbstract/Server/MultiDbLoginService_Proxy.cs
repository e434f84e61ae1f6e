/*
 * Blocking client proxy for the multi-database login call. Login sends the user ID, password and
 * connection name to the DataAbstract4 service on the active interface and waits for the reply. It
 * returns the Boolean Result and hands back the UserInfo the server sent as an out parameter. The
 * request and the reply share one message, which is cleared once the call ends.
 */
using System;
using BranoMex.SDK;
using BranoMex.SDK.Types;

namespace BranoMex.DataAbstract.Server
{
    public class MultiDbLoginService_Proxy : BaseLoginService_Proxy, IMultiDbLoginService
    {
	    public MultiDbLoginService_Proxy(IMessage aMessage, IClientChannel aClientChannel) : base(aMessage, aClientChannel) {}
	    public MultiDbLoginService_Proxy(IMessage aMessage, IClientChannel aClientChannel, String anInterfaceName) : base(aMessage, aClientChannel, anInterfaceName) {}
	    public MultiDbLoginService_Proxy(IRemoteService aRemoteService) : base(aRemoteService) {}
	    public MultiDbLoginService_Proxy(IRemoteService aRemoteService, String anInterfaceName) : base(aRemoteService, anInterfaceName) {}
	    public MultiDbLoginService_Proxy(Uri anUri) : base(anUri) {}
	    public MultiDbLoginService_Proxy(String aUrl) : base(aUrl) {}

	    /// <summary>
	    /// The V5 subclass overrides this name with its own.
	    /// </summary>
	    public override string InterfaceName { get { return "MultiDbLoginService"; }} 

        public virtual Boolean Login(String aUserID, String aPassword, String aConnectionName, out BranoMex.DataAbstract.Server.UserInfo aUserInfo)
        {
           	IMessage ___local_message = ___GetMessage();
            // CheckForOutputParameters is called before the request is built because Login returns
            // data through an out parameter.
            ___local_message.CheckForOutputParameters();
            try {
                ___local_message.InitializeRequestMessage(ClientChannel as IChannel, "DataAbstract4", ActiveInterfaceName, "Login");
                // The three strings are written in parameter order, each under its own parameter
                // name, as UTF-8.
                ___local_message.WriteUtf8String("aUserID", aUserID);
                ___local_message.WriteUtf8String("aPassword", aPassword);
                ___local_message.WriteUtf8String("aConnectionName", aConnectionName);
                ___local_message.FinalizeMessage();
                // Dispatch blocks until the reply arrives; Result and aUserInfo are then read from
                // this same message.
                ClientChannel.Dispatch(___local_message);
                Boolean ___result = ___local_message.ReadBoolean("Result");
                aUserInfo = (BranoMex.DataAbstract.Server.UserInfo)___local_message.Read("aUserInfo", typeof(BranoMex.DataAbstract.Server.UserInfo), StreamingFormat.Default);
                  return ___result;
             } finally {
                // The message is cleared whether the call returns or throws.
                ___ClearMessage(___local_message);
            }
        }
    }
}
