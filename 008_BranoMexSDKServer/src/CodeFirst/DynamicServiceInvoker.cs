/*
 * Dispatches one incoming message to a reflected service method and builds its reply. The
 * constructor indexes the method descriptors by name. GetMethodInvoker hands out a delegate only
 * for names in that table. When the delegate runs, it reads the in and in-out arguments from the
 * message and invokes the method on the service instance. It then reinitialises the same message
 * as the response, writes the result and the out and in-out values into it, and finalizes it.
 */
using System;
using System.Collections.Generic;
using BranoMex.SDK.Server;
using BranoMex.SDK;
using System.Reflection;

namespace BranoMex.SDK.Server.CodeFirst
{
	public sealed class DynamicServiceInvoker: Object, IServiceInvoker
	{
		readonly string _libraryName;
		readonly string _serviceName;
		readonly IDictionary<string, RodlMethodInfo> _serviceMethods;

		public DynamicServiceInvoker (String libraryName, String serviceName, IList<RodlMethodInfo> serviceMethods) 
		{
			_libraryName = libraryName;
			_serviceName = serviceName;
			// Dictionary.Add throws ArgumentException on a repeated name, so two descriptors
			// sharing a Name (for example overloads) make construction fail. A null list gives an
			// empty table.
			_serviceMethods = new Dictionary<string, RodlMethodInfo>(serviceMethods != null ? serviceMethods.Count : 0);

			if (serviceMethods != null)
				foreach (var serviceMethod in serviceMethods)
					_serviceMethods.Add(serviceMethod.Name, serviceMethod);
		}

		void ServiceMethodInvoker (
			IROService service, 
			IMessage message, 
			IServerChannelInfo channelInfo, 
			out ResponseOptions responseOptions
		) {
			var methodName = message.MessageName;
			// The indexer throws KeyNotFoundException for an unknown name; callers reach this only
			// through GetMethodInvoker, which has already checked the key.
			var serviceMethod = _serviceMethods[methodName];
			var paramSet = serviceMethod.Parameters;
			var parameters = new object[serviceMethod.Parameters.Length];
			Object returnValue;
			Int32 i = 0;
			RodlParameterInfo param;
			for (; i < paramSet.Length; i++) {
				param = paramSet[i];
				// Pure out slots start as null. MethodInfo.Invoke copies by-ref results back into
				// this array, which is why the second loop reads parameters[i] after the call.
				parameters[i] = (param.Direction == ParameterDirection.pdIn || param.Direction == ParameterDirection.pdInOut) ? message.Read(param.Name, param.Type, param.Format) : null;
			}
			returnValue = serviceMethod.MethodInfo.Invoke(service, parameters);
			// The response is initialized only after the call returns, and before any Write, so
			// the incoming values are fully read first.
			message.InitializeResponseMessage(channelInfo, _libraryName, _serviceName, methodName + "Response");
			if (serviceMethod.Result != null)
				message.Write("Result", returnValue, serviceMethod.Result.Type, serviceMethod.Result.Format);
			if (serviceMethod.HasOutParameters) {
				i = 0;
				for (; i < paramSet.Length; i++) {
					param = paramSet[i];
					if (param.Direction != ParameterDirection.pdOut && param.Direction != ParameterDirection.pdInOut)
						continue;
					message.Write(param.Name, parameters[i], param.Type, param.Format);
				}
			}
			message.FinalizeMessage();
			responseOptions = ResponseOptions.roDefault;
		}

		public ServiceMethodInvoker GetMethodInvoker (string methodName) {
			// Returns null, not a delegate, when the message names a method this service does not
			// expose.
			return _serviceMethods.ContainsKey(methodName) == false ? null : new ServiceMethodInvoker(ServiceMethodInvoker);
		}

	}
}
