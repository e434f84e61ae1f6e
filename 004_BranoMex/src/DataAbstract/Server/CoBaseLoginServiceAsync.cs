/*
 * Factory methods that build a BaseLoginService_AsyncProxy from a message and client channel, a
 * remote service, a Uri or a URL string, and return it typed as IBaseLoginService_Async so callers
 * see only the Begin/End login contract.
 */
using System;
using BranoMex.SDK;
using BranoMex.SDK.Types;

namespace BranoMex.DataAbstract.Server
{
    public static class CoBaseLoginServiceAsync
    {
	    public static IBaseLoginService_Async Create(IMessage message, IClientChannel clientChannel) {
		    return new BaseLoginService_AsyncProxy(message, clientChannel) as IBaseLoginService_Async;
        }

	    public static IBaseLoginService_Async Create(IRemoteService remoteService) {
		    return new BaseLoginService_AsyncProxy(remoteService) as IBaseLoginService_Async;
        }

        public static IBaseLoginService_Async Create(Uri uri) {
		    return new BaseLoginService_AsyncProxy(uri) as IBaseLoginService_Async;
        }

		/// <summary>
		/// The URL text is handed to the proxy constructor unchanged; no parsing or checking
		/// happens here.
		/// </summary>
		public static IBaseLoginService_Async Create(String url) {
			return new BaseLoginService_AsyncProxy(url) as IBaseLoginService_Async;
        }
    }
}
