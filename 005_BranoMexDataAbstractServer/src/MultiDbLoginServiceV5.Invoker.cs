/*
 * Server-side handlers for two MultiDbLoginServiceV5 calls, in a class derived from
 * MultiDbLoginService_Invoker. Each static handler casts the incoming service instance to
 * IMultiDbLoginServiceV5 and calls the matching method. It writes the return value as "Result"
 * into a response under the "DataAbstract4" namespace, finalizes the message, and sets
 * FreeInstance as the response option.
 */
using System;
using BranoMex.SDK;
using BranoMex.SDK.Server;
using BranoMex.SDK.Types;
using BranoMex.DataAbstract;

namespace BranoMex.DataAbstract.Server
{
	[BranoMex.SDK.Server.InvokerAttribute()]
	[System.Reflection.ObfuscationAttribute(Exclude = true)]
	public class MultiDbLoginServiceV5_Invoker : MultiDbLoginService_Invoker
	{

		public MultiDbLoginServiceV5_Invoker() : base()
		{
		}

		public static void Invoke_GetConnectionNames(BranoMex.SDK.IROService __Instance, BranoMex.SDK.IMessage __Message, BranoMex.SDK.Server.IServerChannelInfo __ServerChannelInfo, out BranoMex.SDK.Server.ResponseOptions __oResponseOptions)
		{
			// Sized for one tracked object, the result array; the finally block disposes it even
			// if the call or the write throws.
			global::BranoMex.SDK.ObjectDisposer __disposer = new global::BranoMex.SDK.ObjectDisposer(1);
			try
			{
				string[] __result = default(System.String[]);
				// The cast throws InvalidCastException if the instance does not implement
				// IMultiDbLoginServiceV5.
				__result = ((global::BranoMex.DataAbstract.Server.IMultiDbLoginServiceV5)__Instance).GetConnectionNames( );
				__disposer.Add(__result);
				__Message.InitializeResponseMessage(__ServerChannelInfo, "DataAbstract4", "MultiDbLoginServiceV5", "GetConnectionNamesResponse");
				__Message.Write("Result", __result, typeof(global::System.String[]), global::BranoMex.SDK.StreamingFormat.ArrayOfUTF8String);
				__Message.FinalizeMessage();
				__oResponseOptions = global::BranoMex.SDK.Server.ResponseOptions.FreeInstance;
			}
			finally {
				__disposer.Dispose();
			}
		}

		public static void Invoke_GetDefaultConnectionName(BranoMex.SDK.IROService __Instance, BranoMex.SDK.IMessage __Message, BranoMex.SDK.Server.IServerChannelInfo __ServerChannelInfo, out BranoMex.SDK.Server.ResponseOptions __oResponseOptions)
		{
			string __result = default(System.String);
			__result = ((global::BranoMex.DataAbstract.Server.IMultiDbLoginServiceV5)__Instance).GetDefaultConnectionName( );
			__Message.InitializeResponseMessage(__ServerChannelInfo, "DataAbstract4", "MultiDbLoginServiceV5", "GetDefaultConnectionNameResponse");
			// Nothing is registered for disposal here because only a single string is written.
			__Message.WriteUtf8String("Result", __result);
			__Message.FinalizeMessage();
			__oResponseOptions = global::BranoMex.SDK.Server.ResponseOptions.FreeInstance;
		}
	}
}
