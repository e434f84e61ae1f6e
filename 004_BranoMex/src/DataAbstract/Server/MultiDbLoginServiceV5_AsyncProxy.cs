/*
 * Asynchronous client proxy for the V5 multi-database login interface. It adds Begin/End pairs for
 * the list of connection names and for the default connection name, and inherits the asynchronous
 * login calls. Each Begin method fills a parameterless request for the DataAbstract4 service and
 * starts it on the client channel. The message stays in use until the caller passes the returned
 * IAsyncResult to the matching End method, which reads Result and then clears the message.
 */
using System;
using BranoMex.SDK;
using BranoMex.SDK.Types;

namespace BranoMex.DataAbstract.Server
{
    public class MultiDbLoginServiceV5_AsyncProxy : MultiDbLoginService_AsyncProxy, IMultiDbLoginServiceV5_Async
    {
	    public MultiDbLoginServiceV5_AsyncProxy(IMessage aMessage, IClientChannel aClientChannel) : base(aMessage, aClientChannel) {}
	    public MultiDbLoginServiceV5_AsyncProxy(IMessage aMessage, IClientChannel aClientChannel, String anInterfaceName) : base(aMessage, aClientChannel, anInterfaceName) {}
	    public MultiDbLoginServiceV5_AsyncProxy(IRemoteService aRemoteService) : base(aRemoteService) {}
	    public MultiDbLoginServiceV5_AsyncProxy(IRemoteService aRemoteService, String anInterfaceName) : base(aRemoteService, anInterfaceName) {}
	    public MultiDbLoginServiceV5_AsyncProxy(Uri anUri) : base(anUri) {}
	    public MultiDbLoginServiceV5_AsyncProxy(String aUrl) : base(aUrl) {}

	    /// <summary>
	    /// Reports the V5 interface name in place of the MultiDbLoginService name from the base
	    /// class.
	    /// </summary>
	    public override string InterfaceName { get { return "MultiDbLoginServiceV5"; }} 

        public virtual IAsyncResult BeginGetConnectionNames(AsyncCallback ___callback, Object ___userData)
        {
           	IMessage ___localMessage = ___GetMessage();
            try {
                ___localMessage.InitializeRequestMessage(ClientChannel as IChannel, "DataAbstract4", ActiveInterfaceName, "GetConnectionNames");
                ___localMessage.FinalizeMessage();
      			return ClientChannel.AsyncDispatch(___localMessage, ___callback, ___userData) as IAsyncResult;
            } catch (Exception) {
                ___ClearMessage(___localMessage);
            	throw;
            }
        }
        
        public virtual String[] EndGetConnectionNames(IAsyncResult ___asyncResult)
        {
            // The argument must be the IAsyncResult from the matching Begin call; any object that
            // is not an IClientAsyncResult makes this cast throw InvalidCastException.
            IMessage ___localMessage = ((IClientAsyncResult)___asyncResult).Message;
            try {
                // Result is read as a string array with every element in UTF-8 form; the finally
                // block clears the message even if reading throws.
                String[] ___result = (String[]) ___localMessage.Read("Result", typeof(String[]), StreamingFormat.Utf8String);
                return ___result;
             } finally {
                ___ClearMessage(___localMessage);
            }
        } 

        public virtual IAsyncResult BeginGetDefaultConnectionName(AsyncCallback ___callback, Object ___userData)
        {
           	IMessage ___localMessage = ___GetMessage();
            try {
                ___localMessage.InitializeRequestMessage(ClientChannel as IChannel, "DataAbstract4", ActiveInterfaceName, "GetDefaultConnectionName");
                ___localMessage.FinalizeMessage();
      			return ClientChannel.AsyncDispatch(___localMessage, ___callback, ___userData) as IAsyncResult;
            } catch (Exception) {
                ___ClearMessage(___localMessage);
            	throw;
            }
        }
        
        public virtual String EndGetDefaultConnectionName(IAsyncResult ___asyncResult)
        {
            IMessage ___localMessage = ((IClientAsyncResult)___asyncResult).Message;
            try {
                // The default name is a single UTF-8 string under Result, and the message is
                // cleared afterwards just as in EndGetConnectionNames.
                String ___result = ___localMessage.ReadUtf8String("Result");
                return ___result;
             } finally {
                ___ClearMessage(___localMessage);
            }
        } 
    }
}
