/*
 * Dispatches one HTTP API call to a service method and writes the HTTP reply. Invoke runs the
 * stages in order: TryReadRequestParameters finds the route and builds the message, the service is
 * looked up by the message's interface name, and TryReadAuthenticationInfo yields the session.
 * InvokeServiceMethod then runs the method, and the authentication info and the result are
 * written. A failing stage ends the call through WriteErrorResponse, so no later stage runs. One
 * message object carries the request parameters in and the method's result out.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using BranoMex.SDK.Exceptions;
using BranoMex.SDK.Helpers;

namespace BranoMex.SDK.Server.HttpApi
{
    public class ApiInvoker : IApiInvoker
    {
		private const string AcceptHeaderName = "Accept";
		private const string AcceptJsonHeaderValue = "application/json";
		private const string AcceptWildcardHeaderValue = "*/*";

		private const string ContentDispositionHeaderName = "Content-Disposition";

		/// <summary>
		/// Message of the ServerSetupException raised when the service has no invoker for the
		/// message name; {0} is that name.
		/// </summary>
		private const string ExceptionInvokerNotFound = "Invoker method for {0} not found";

        private readonly IApiRouter _router;
        private readonly IApiRequestParser _parser;
        private readonly IApiServiceProvider _serviceProvider;
        private readonly IApiAuthenticationManager _authenticationManager;

        public ApiInvoker(IApiRouter router, IApiRequestParser parser, IApiServiceProvider serviceProvider, IApiAuthenticationManager authenticationManager)
        {
            _router = router;
            _parser = parser;
            _serviceProvider = serviceProvider;
            _authenticationManager = authenticationManager;
        }

        public void Invoke(IServerChannelInfo context, IHttpRequest request, IHttpResponse response, Stream requestData, Stream responseData)
        {
            IApiMessage messageAboutToInvoke;
			var route = default(IApiRoute);
			
			var callStatus = TryReadRequestParameters(request, requestData, out route, out messageAboutToInvoke);
            if (callStatus != HttpStatusCode.OK)
            {
                WriteErrorResponse(response, responseData, callStatus, null);
                return;
            }

            var serviceInfo = _serviceProvider.GetService(messageAboutToInvoke.InterfaceName);
            if (serviceInfo == null)
            {
                WriteErrorResponse(response, responseData, HttpStatusCode.NotFound, null);
                return;
            }

			IApiSession sessionInfo;

            callStatus = TryReadAuthenticationInfo(request, out sessionInfo);
            if (callStatus != HttpStatusCode.OK)
            {
                WriteErrorResponse(response, responseData, callStatus, null);
                return;
            }

            // A TargetInvocationException is unwrapped so that its inner exception picks the
            // status. A SessionNotFoundException reaching this try directly gives 401, and
            // anything not matched by a specific clause gives 400 with no body.
            try
            {
                InvokeServiceMethod(serviceInfo, sessionInfo, context, messageAboutToInvoke);
            }
			catch (ApiMethodException e)
			{
				HandleServiceMethodException(response, responseData, e);
				return;
			}
			catch (TargetInvocationException e)
			{
				HandleServiceMethodException(response, responseData, e.InnerException);
                return;
			}
			catch (SessionNotFoundException )
			{
				WriteErrorResponse(response, responseData, HttpStatusCode.Unauthorized, null);
				return;
			}
            catch (Exception)
            {
              	WriteErrorResponse(response, responseData, HttpStatusCode.BadRequest, null);
                return;
            }

			// Reached only after a successful call, so the session ID that InvokeServiceMethod
			// left in sessionInfo, possibly Guid.Empty, is what gets written out.
			WriteAuthenticationInfo(response, messageAboutToInvoke, sessionInfo);
			// The route's ResponseCode is the default status; an ApiResult written by the method
			// overrides it.
			WriteServiceMethodResult(response, responseData, route.ResponseCode, messageAboutToInvoke);
        }

        private HttpStatusCode TryReadRequestParameters(IHttpRequest request, Stream requestData, out IApiRoute route, out IApiMessage message)
        {
            route = null;
            message = null;

            ApiRequestMethod requestMethod;
            // Only GET, POST, PUT and DELETE convert; other verbs, such as PATCH or HEAD, give
            // 501.
            if (!ApiRequestMethodConverter.TryConvert(request.Method, out requestMethod))
            {
                return HttpStatusCode.NotImplemented;
            }

            var accepts = request?.Header == null ? null : request.Header[AcceptHeaderName];
            if (!string.IsNullOrEmpty(accepts) &&
                !accepts.Contains(AcceptJsonHeaderValue) &&
                !accepts.Contains(AcceptWildcardHeaderValue))
            {
                return HttpStatusCode.NotImplemented;
            }

            var path = _parser.ParsePath(request.TargetUrl);
            route = _router.FindApiRoute(requestMethod, path);
            if (route == null)
            {
                return HttpStatusCode.NotFound;
            }

            try
            {
                // A SerializerException while building the message becomes 400.
                message = _parser.ParseParameters(route, path, request, requestData);
            }
            catch (SerializerException )
            {
                return HttpStatusCode.BadRequest;
            }

            return HttpStatusCode.OK;
        }

        private HttpStatusCode TryReadAuthenticationInfo(IHttpRequest request, out IApiSession sessionInfo)
        {
            try
            {
                sessionInfo = _authenticationManager.ReadAuthenticationInfo(request);
            }
            catch (SessionNotFoundException )
            {
                sessionInfo = null;
                return HttpStatusCode.Unauthorized;
            }

            return HttpStatusCode.OK;
        }

        /// <summary>
        /// Acquire and release are paired through try/finally with the same session ID, so the
        /// instance goes back to the class factory whether the method returns or throws.
        /// </summary>
        private void InvokeServiceMethod(ServiceInfo serviceInfo, IApiSession sessionInfo, IServerChannelInfo context, IMessage message)
        {
            // Kept apart because sessionInfo.SessionId may be replaced after the call, and
            // Deactivate and ReleaseInstance need the ID the instance was acquired with.
            var sessionId = sessionInfo.SessionId;

            var service = serviceInfo.ClassFactory.AcquireInstance(sessionId);
            var activatable = service as IActivatableService;
            try
            {
                // As for a message call: the session (and login, where the service asks for it)
                // is checked here; a missing one gives SessionNotFoundException, answered as 401.
                if (activatable != null)
                {
                    // The second argument is true when the service type carries
                    // ServiceRequiresLoginAttribute.
                    activatable.Activate(sessionId, TypeHelpers.IsAttributeDefined(serviceInfo.ServiceType, typeof(ServiceRequiresLoginAttribute)), null);
                }

                var channelService = service as IChannelAwareService;
                if (channelService != null)
                {
                    channelService.OnServiceActivated(context);
                }

                var messageService = service as IMessageAwareService;
                if (messageService != null)
                {
                    messageService.OnServiceActivated(message);
                }

                var methodInvoker = serviceInfo.GetMethodInvoker(message.MessageName);
                if (methodInvoker == null)
                    throw new BranoMex.SDK.Exceptions.ServerSetupException(string.Format(ExceptionInvokerNotFound, message.MessageName));

                ResponseOptions headers;
                try
                {
                    methodInvoker(service, message, context, out headers);
                }
                catch (Exception e)
                {
                    var serviceEvents = service as IServiceEvents;
                    if (serviceEvents == null)
                    {
                        throw;
                    }

                    // The hook sees the inner exception of a TargetInvocationException, but the
                    // original exception is rethrown either way for Invoke to map.
                    var th = (e is TargetInvocationException) ? e.InnerException : e;
                    serviceEvents.OnServiceMethodException(serviceInfo.ServiceName, message.MessageName, th);
                    throw;
                }


                var currentService = service as Service;
                if (currentService != null)
                {
                    // The session to report follows the service: its SessionID when HasSession is
                    // true, otherwise Guid.Empty.
                    sessionInfo.SessionId = currentService.HasSession ? currentService.SessionID : Guid.Empty;
                }
            }
            finally
            {
                if (activatable != null && activatable.IsActive)
                {
                    activatable.Deactivate(sessionId);
                }
                serviceInfo.ClassFactory.ReleaseInstance(sessionId, service);
            }
        }

		/// <summary>
		/// Null, as from a TargetInvocationException without an inner exception, gives 500 with no
		/// body. An ApiMethodException gives its own ErrorCode and message, for example 409 with
		/// the body "Exists". Anything else gives 500 with the exception's message as text.
		/// </summary>
		private void HandleServiceMethodException(IHttpResponse response, Stream responseData, Exception ex)
		{
			if (ex == null)
			{
				WriteErrorResponse(response, responseData, HttpStatusCode.InternalServerError, null);
				return;
			}

			var specificException = ex as ApiMethodException;
			if (specificException != null)
			{
				WriteErrorResponse(response, responseData, specificException.ErrorCode, specificException.Message);
				return;
			}

			WriteErrorResponse(response, responseData, HttpStatusCode.InternalServerError, ex.Message);
		}

        private void WriteAuthenticationInfo(IHttpResponse response, IApiMessage message, IApiSession sessionInfo)
        {
            _authenticationManager.WriteAuthenticationInfo(response, message, sessionInfo);
		}

		private void WriteServiceMethodResult(IHttpResponse response, Stream responseData, HttpStatusCode responseCode, IApiMessage resultMessage)
		{
			// Without an ApiResult the message reports -1, so the route's code, say 201, is used.
			// An empty message then gets the status only, with no body, content type or
			// Content-Disposition.
			response.HttpCode = resultMessage.HttpStatusCode > 0 ? (HttpStatusCode)resultMessage.HttpStatusCode : responseCode;
			if (resultMessage.IsEmpty)
			{
				return;
			}

			resultMessage.WriteToStream(responseData);
			response.ContentType = resultMessage.ContentType;

			var contentDisposition = resultMessage.ContentDisposition;
			if (!string.IsNullOrEmpty(contentDisposition))
			{
				response.Header[ContentDispositionHeaderName] = contentDisposition;
			}
		}

		private void WriteErrorResponse(IHttpResponse response, Stream responseData, HttpStatusCode errorCode, string errorMessage)
		{
			response.HttpCode = errorCode;

			// A body is written only for a non-empty message, as UTF-8 plain text; otherwise the
			// status stands alone.
			if (!string.IsNullOrEmpty(errorMessage))
			{
				response.ContentType = "text/plain; charset=utf-8";
                StreamHelpers.Utf8StringToStream(errorMessage, responseData);
			}
		}
	}
}
