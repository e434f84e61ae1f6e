/*
 * Factory methods that create a MultiDbLoginService_AsyncProxy for Begin/End style calls, taking a
 * message plus channel, a remote service, a Uri or a URL string, and returning it as
 * IMultiDbLoginService_Async.
 */
using System;
using BranoMex.SDK;
using BranoMex.SDK.Types;

namespace BranoMex.DataAbstract.Server
{
    public static class CoMultiDbLoginServiceAsync
    {
	    public static IMultiDbLoginService_Async Create(IMessage message, IClientChannel clientChannel) {
		    // The proxy class lists IMultiDbLoginService_Async among its interfaces, so the cast
		    // always succeeds.
		    return new MultiDbLoginService_AsyncProxy(message, clientChannel) as IMultiDbLoginService_Async;
        }

	    public static IMultiDbLoginService_Async Create(IRemoteService remoteService) {
		    return new MultiDbLoginService_AsyncProxy(remoteService) as IMultiDbLoginService_Async;
        }

        public static IMultiDbLoginService_Async Create(Uri uri) {
		    return new MultiDbLoginService_AsyncProxy(uri) as IMultiDbLoginService_Async;
        }

		public static IMultiDbLoginService_Async Create(String url) {
			return new MultiDbLoginService_AsyncProxy(url) as IMultiDbLoginService_Async;
        }
    }
}
