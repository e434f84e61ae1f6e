/*
 * Factory methods that create a blocking MultiDbLoginService_Proxy from whatever connection source
 * the caller holds; each overload forwards its arguments unchanged to the matching proxy
 * constructor.
 */
using System;
using BranoMex.SDK;
using BranoMex.SDK.Types;

namespace BranoMex.DataAbstract.Server
{
    public static class CoMultiDbLoginService
    {
	    public static IMultiDbLoginService Create(IMessage message, IClientChannel clientChannel) {
		    // MultiDbLoginService_Proxy declares IMultiDbLoginService, and a freshly constructed
		    // object is never null, so this as-cast cannot yield null.
		    return new MultiDbLoginService_Proxy(message, clientChannel) as IMultiDbLoginService;
        }

	    public static IMultiDbLoginService Create(IRemoteService remoteService) {
		    return new MultiDbLoginService_Proxy(remoteService) as IMultiDbLoginService;
        }

        public static IMultiDbLoginService Create(Uri uri) {
		    return new MultiDbLoginService_Proxy(uri) as IMultiDbLoginService;
        }

		public static IMultiDbLoginService Create(String url) {
			return new MultiDbLoginService_Proxy(url) as IMultiDbLoginService;
        }
    }
}
