/*
 * Factory methods that create a MultiDbLoginServiceV5_AsyncProxy for asynchronous use, with one
 * overload per connection source (message and channel, remote service, Uri, URL string), each
 * returning the proxy as IMultiDbLoginServiceV5_Async.
 */
using System;
using BranoMex.SDK;
using BranoMex.SDK.Types;

namespace BranoMex.DataAbstract.Server
{
    public static class CoMultiDbLoginServiceV5Async
    {
	    public static IMultiDbLoginServiceV5_Async Create(IMessage message, IClientChannel clientChannel) {
		    // The proxy class declares IMultiDbLoginServiceV5_Async, so this cast always yields a
		    // non-null reference.
		    return new MultiDbLoginServiceV5_AsyncProxy(message, clientChannel) as IMultiDbLoginServiceV5_Async;
        }

	    public static IMultiDbLoginServiceV5_Async Create(IRemoteService remoteService) {
		    return new MultiDbLoginServiceV5_AsyncProxy(remoteService) as IMultiDbLoginServiceV5_Async;
        }

        public static IMultiDbLoginServiceV5_Async Create(Uri uri) {
		    return new MultiDbLoginServiceV5_AsyncProxy(uri) as IMultiDbLoginServiceV5_Async;
        }

		public static IMultiDbLoginServiceV5_Async Create(String url) {
			return new MultiDbLoginServiceV5_AsyncProxy(url) as IMultiDbLoginServiceV5_Async;
        }
    }
}
