/*
 * Dispatches two remote calls to a service instance. Each static method reads its array argument
 * from the incoming message, casts the instance to ISimpleDataAbstractService and calls the
 * matching method. It then reuses the same message object as the response that carries the result.
 * Arguments and results go to a disposer released in finally, so they are disposed even when
 * reading, the call or writing throws.
 */
using System.Reflection;
using System.Runtime.Serialization.Formatters;
using BranoMex.SDK;
using BranoMex.SDK.Server;
namespace BranoMex.DataAbstract.Server {
    [Invoker]
    [System.Reflection.Obfuscation(Exclude = true)]
    public class SimpleDataAbstractService_Invoker : DataAbstractService_Invoker {
        public SimpleDataAbstractService_Invoker() : base() {
        }
        public static void Invoke_SimpleGetData(IROService __Instance, IMessage __Message, IServerChannelInfo __ServerChannelInfo, out ResponseOptions __oResponseOptions) {
            // Holds the argument array and the result so both are disposed together in finally.
            ObjectDisposer __disposer = new ObjectDisposer(2);
            try {
                SimpleRequestInfo[] aRequest = (SimpleRequestInfo[])__Message.Read("Request", typeof(SimpleRequestInfo[]), StreamingFormat.Default);
                __disposer.Add(aRequest);
                SimpleDataResult[] __result = ((ISimpleDataAbstractService)__Instance).SimpleGetData(aRequest);
                __disposer.Add(__result);
                // The response is set up only after the service call returns and before Write, and
                // FinalizeMessage closes it. If the call throws, no response is written here.
                __Message.InitializeResponseMessage(__ServerChannelInfo, "DataAbstractSimple", "SimpleDataAbstractService", "SimpleGetDataResponse");
                __Message.Write("Result", __result, typeof(SimpleDataResult[]), StreamingFormat.Default);
                __Message.FinalizeMessage();
                __oResponseOptions = ResponseOptions.None;
            }
            finally {
                __disposer.Dispose();
            }
        }
        /// <summary>
        /// Follows the same sequence as Invoke_SimpleGetData, reading the "aDelta" parameter and
        /// writing the returned delta array back as "Result".
        /// </summary>
        public static void Invoke_SimpleUpdateData(IROService __Instance, IMessage __Message, IServerChannelInfo __ServerChannelInfo, out ResponseOptions __oResponseOptions) {
            ObjectDisposer __disposer = new ObjectDisposer(2);
            try {
                SimpleDelta[] aDelta = (SimpleDelta[])__Message.Read("aDelta", typeof(SimpleDelta[]), StreamingFormat.Default);
                __disposer.Add(aDelta);
                SimpleDelta[] __result = ((ISimpleDataAbstractService)__Instance).SimpleUpdateData(aDelta);
                __disposer.Add(__result);
                __Message.InitializeResponseMessage(__ServerChannelInfo, "DataAbstractSimple", "SimpleDataAbstractService", "SimpleUpdateDataResponse");
                __Message.Write("Result", __result, typeof(SimpleDelta[]), StreamingFormat.Default);
                __Message.FinalizeMessage();
                __oResponseOptions = ResponseOptions.None;
            }
            finally {
                __disposer.Dispose();
            }
        }

    }
} 
