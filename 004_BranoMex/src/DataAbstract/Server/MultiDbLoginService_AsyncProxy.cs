/*
 * Asynchronous client proxy for the multi-database login call, where the login names a connection
 * as well as a user and password. BeginLogin writes the three strings into a request for the
 * DataAbstract4 service and starts an asynchronous dispatch. EndLogin must later be given that
 * IAsyncResult to read the Boolean result and the returned UserInfo. The message belongs to the
 * pending call from Begin until End clears it, except when Begin fails and clears it itself.
 */
using System;
using BranoMex.SDK;
using BranoMex.SDK.Types;

namespace BranoMex.DataAbstract.Server
{
    public class MultiDbLoginService_AsyncProxy : BaseLoginService_AsyncProxy, IMultiDbLoginService_Async
    {
	    public MultiDbLoginService_AsyncProxy(IMessage aMessage, IClientChannel aClientChannel) : base(aMessage, aClientChannel) {}
	    public MultiDbLoginService_AsyncProxy(IMessage aMessage, IClientChannel aClientChannel, String anInterfaceName) : base(aMessage, aClientChannel, anInterfaceName) {}
	    public MultiDbLoginService_AsyncProxy(IRemoteService aRemoteService) : base(aRemoteService) {}
	    public MultiDbLoginService_AsyncProxy(IRemoteService aRemoteService, String anInterfaceName) : base(aRemoteService, anInterfaceName) {}
	    public MultiDbLoginService_AsyncProxy(Uri anUri) : base(anUri) {}
	    public MultiDbLoginService_AsyncProxy(String aUrl) : base(aUrl) {}

	    /// <summary>
	    /// Overridden by the V5 proxy, which reports its own interface name instead.
	    /// </summary>
	    public override string InterfaceName { get { return "MultiDbLoginService"; }} 

        public virtual IAsyncResult BeginLogin(String aUserID, String aPassword, String aConnectionName, AsyncCallback ___callback, Object ___userData)
        {
           	IMessage ___localMessage = ___GetMessage();
            try {
                ___localMessage.InitializeRequestMessage(ClientChannel as IChannel, "DataAbstract4", ActiveInterfaceName, "Login");
                // Arguments are written under their parameter names as UTF-8 strings after
                // InitializeRequestMessage and before FinalizeMessage.
                ___localMessage.WriteUtf8String("aUserID", aUserID);
                ___localMessage.WriteUtf8String("aPassword", aPassword);
                ___localMessage.WriteUtf8String("aConnectionName", aConnectionName);
                ___localMessage.FinalizeMessage();
      			return ClientChannel.AsyncDispatch(___localMessage, ___callback, ___userData) as IAsyncResult;
            } catch (Exception) {
                // Clearing on failure matters because the caller gets no IAsyncResult it could
                // pass to EndLogin.
                ___ClearMessage(___localMessage);
            	throw;
            }
        }
        
        public virtual Boolean EndLogin(IAsyncResult ___asyncResult, out BranoMex.DataAbstract.Server.UserInfo aUserInfo)
        {
            IMessage ___localMessage = ((IClientAsyncResult)___asyncResult).Message;
           	// CheckForOutputParameters runs on the reply before Result or aUserInfo is read.
           	___localMessage.CheckForOutputParameters();
            try {
                Boolean ___result = ___localMessage.ReadBoolean("Result");
                // The out parameter aUserInfo is read after Result and cast to UserInfo; the
                // finally block clears the message even when either read throws.
                aUserInfo = (BranoMex.DataAbstract.Server.UserInfo)___localMessage.Read("aUserInfo", typeof(BranoMex.DataAbstract.Server.UserInfo), StreamingFormat.Default);
                return ___result;
             } finally {
                ___ClearMessage(___localMessage);
            }
        } 
    }
}
