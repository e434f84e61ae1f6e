/*
 * Factory methods that create a blocking MultiDbLoginServiceV5_Proxy, which adds the
 * connection-name queries to the multi-database login calls, and return it typed as
 * IMultiDbLoginServiceV5.
 */
using System;
using BranoMex.SDK;
using BranoMex.SDK.Types;

namespace BranoMex.DataAbstract.Server
{
    public static class CoMultiDbLoginServiceV5
    {
	    public static IMultiDbLoginServiceV5 Create(IMessage message, IClientChannel clientChannel) {
		    // Because the proxy declares IMultiDbLoginServiceV5, this as-cast never produces null.
		    return new MultiDbLoginServiceV5_Proxy(message, clientChannel) as IMultiDbLoginServiceV5;
        }

	    public static IMultiDbLoginServiceV5 Create(IRemoteService remoteService) {
		    return new MultiDbLoginServiceV5_Proxy(remoteService) as IMultiDbLoginServiceV5;
        }

        public static IMultiDbLoginServiceV5 Create(Uri uri) {
		    return new MultiDbLoginServiceV5_Proxy(uri) as IMultiDbLoginServiceV5;
        }

		public static IMultiDbLoginServiceV5 Create(String url) {
			return new MultiDbLoginServiceV5_Proxy(url) as IMultiDbLoginServiceV5;
        }
    }
}
