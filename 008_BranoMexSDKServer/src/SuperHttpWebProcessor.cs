/*
 * Lets ASP.NET drive a SuperHttpServerChannel through its asynchronous begin/end request pattern.
 * BeginProcessRequest copies the request headers and method, turns away oversized bodies, and
 * reads POST, PUT and MERGE bodies with chained BeginRead calls in DataCallback before handing the
 * request to the base ProcessRequest. The SendResponse override writes the reply asynchronously,
 * and ResponseCallback closes the output stream and calls the ASP.NET callback. A single
 * AsyncOperation object carries the context, buffer, read position and completion flag through
 * every step. It is both the IServerChannelInfo the base channel sees and the IAsyncResult ASP.NET
 * gets.
 */
using System;
using System.Web;
using BranoMex.SDK.Http;
using BranoMex.InternetPack.Http;

namespace BranoMex.SDK.Server
{
    public class SuperHttpWebProcessor : SuperHttpServerChannel
    {
        /// <summary>
        /// Starts from the base class default, so ServerName is never null unless a caller assigns
        /// null.
        /// </summary>
        public SuperHttpWebProcessor()
        {
            _serverName = DEFAULT_SERVER_NAME;
        }

		private string _serverName;

		[System.ComponentModel.Category("Server")]
		[System.ComponentModel.DefaultValue("Remoting SDK for .NET HTTP Server")]
		public override string ServerName
		{
            get
            {
                return _serverName;
            }
            set
            {
                _serverName = value;
            }
        }

        /// <summary>
        /// Returns an operation whose completion is signalled only through the callback. When the
        /// request is rejected or the read fails at once, that callback runs before this method
        /// returns.
        /// </summary>
        public IAsyncResult BeginProcessRequest(HttpContext context, AsyncCallback callback, Object userData)
        {
            // Set on each request, because OpenHttpChannel and CloseHttpChannel do no work in this
            // host.
            Active = true;

            AsyncOperation operation = new AsyncOperation(callback, userData, context, this);
            HttpHeaders headers = new HttpHeaders();
            for (int i = 0; i < context.Request.Headers.Count; i++)
            {
                headers.SetHeaderValue(context.Request.Headers.GetKey(i), context.Request.Headers[context.Request.Headers.GetKey(i)]);
            }
            // PathInfo is the part of the URL after the handler path. It becomes the path argument
            // later passed to ProcessRequest.
            headers.RequestPath = context.Request.PathInfo;
            headers.RequestType = context.Request.HttpMethod;
            operation.Headers = headers;

            // The 1024-byte margin allows for envelope overhead. With MaxPackageSize 1048576, a
            // Content-Length of 1049600 is accepted and 1049601 is closed unprocessed.
            if (context.Request.ContentLength > MaxPackageSize + 1024)
            {
                operation.Complete = true;
                context.Response.Close();
                callback(operation);
                return operation;
            }


            switch (context.Request.HttpMethod)
            {
                case "POST":
				case "PUT":
				case "MERGE":
                    // The buffer is sized from the declared Content-Length, and DataCallback fills
                    // it until CurrentPosition reaches that length.
                    operation.Data = new byte[context.Request.ContentLength];
                    try
                    {
                        context.Request.InputStream.BeginRead(operation.Data, 0, operation.Data.Length, DataCallback, operation);
                        return operation;
                    }
                    catch (ObjectDisposedException)
                    {
                        operation.Complete = true;
                        context.Response.Close();
                        callback(operation);
                        return operation;
                    }
                    catch (System.SystemException)
                    {
                        operation.Complete = true;
                        context.Response.Close();
                        callback(operation);
                        return operation;
                    }

                default:
                    // Other methods carry no body and are processed on the calling thread with an
                    // empty buffer.
                    operation.Data = new byte[0];
                    ProcessRequest(operation, headers, headers.RequestPath, operation.Data, null);
                    return operation;
            }
        }

        /// <summary>
        /// EndRead may return fewer bytes than asked, so reads are chained. For a 1000-byte body,
        /// reading 600 then 400 moves CurrentPosition to 600, starts a read at offset 600 for 400
        /// bytes, and then reaches 1000 and processes the request.
        /// </summary>
        private void DataCallback(IAsyncResult ar)
        {
            AsyncOperation operation = (AsyncOperation)ar.AsyncState;
            try
            {
                int callCount = operation.Context.Request.InputStream.EndRead(ar);
                operation.CurrentPosition += callCount;
                // A zero-byte read before the buffer is full means the stream ended early, so the
                // partial request is dropped rather than processed.
                if (callCount == 0 && operation.CurrentPosition < operation.Data.Length)
                {
                    operation.Complete = true;
                    operation.Context.Response.Close();
                    operation.Callback(operation);
                    return;
                }
                if (operation.CurrentPosition < operation.Data.Length)
                    operation.Context.Request.InputStream.BeginRead(operation.Data, operation.CurrentPosition, operation.Data.Length - operation.CurrentPosition, DataCallback, operation); else
                    ProcessRequest(operation, operation.Headers, operation.Headers.RequestPath, operation.Data, null);
            }
            catch (ObjectDisposedException)
            {
                operation.Complete = true;
                operation.Context.Response.Close();
                operation.Callback(operation);
            }
            catch (System.SystemException)
            {
                operation.Complete = true;
                operation.Context.Response.Close();
                operation.Callback(operation);
            }
        }

        public void EndProcessRequest(IAsyncResult result)
        {
        }

        /// <summary>
        /// Always throws. Requests can only be served through BeginProcessRequest.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            throw new InvalidOperationException();
        }

        protected override void SendResponse(IServerChannelInfo channel, byte[] responseData, HttpHeaders responseHeaders, SuperHttpServerResponse userData)
        {
            AsyncOperation operation = (AsyncOperation)channel;
            // Complete is also set on rejected or failed requests, so no reply can be written
            // after the request has already been ended.
            if (operation.Complete)
                throw new BranoMex.SDK.Exceptions.SuperChannelException("Cannot call SendResponse twice");

            if (responseHeaders != null)
            {
                foreach (HttpHeader h in responseHeaders)
                {
                    // Content-Type is skipped here and set through the ContentType property
                    // instead, so it is not appended as a second header.
                    if (h.Name.ToLower() != "content-type")
                        operation.Context.Response.AppendHeader(h.Name, h.Value);
                }
				operation.Context.Response.ContentType = responseHeaders.ContentType;
            }
            else
                operation.Context.Response.ContentType = "application/octet-stream";
            try
            {
                // Stored so ResponseCallback can pass it to ResponseFailed if the asynchronous
                // write fails.
                operation.ServerUserData = userData;
                // An empty reply finishes at once without starting a write. A null responseData
                // throws here and is reported by the catch below.
                if (responseData.Length == 0)
                {
                    operation.Context.Response.OutputStream.Close();
                    operation.Complete = true;
                    operation.Callback(operation);
                    return;
                }
                operation.Context.Response.OutputStream.BeginWrite(responseData, 0, responseData.Length, ResponseCallback, operation);
            }
            catch (Exception)
            {
                ResponseFailed(userData);
                operation.Complete = true;
                operation.Callback(operation);
            }
        }

        /// <summary>
        /// The output stream is closed and the callback is run even when EndWrite throws, so
        /// ASP.NET always sees the request finish.
        /// </summary>
        private void ResponseCallback(IAsyncResult ar)
        {
            AsyncOperation operation = (AsyncOperation)ar.AsyncState;
            try
            {
                operation.Context.Response.OutputStream.EndWrite(ar);
            }
            catch (Exception)
            {
                ResponseFailed(operation.ServerUserData);
            }
            operation.Context.Response.OutputStream.Close();
            operation.Complete = true;
            operation.Callback(operation);
        }



        protected override bool ProcessUnknownHttpRequest(IServerChannelInfo target, HttpHeaders request, string path, byte[] data)
        {
            // not supported in ASP.NET; always let IIS serve these
            return false; 
        }

        protected override void OpenHttpChannel()
        {
            // nothing really happening here.
        }

        protected override void CloseHttpChannel()
        {
            // nothing really happening here.
        }


        /// <summary>
        /// The base channel receives this object as IServerChannelInfo and hands it back to
        /// SendResponse, which casts it to recover the HttpContext and callback.
        /// </summary>
        private class AsyncOperation : IServerChannelInfo, IAsyncResult
        {
            public AsyncOperation(AsyncCallback callback, Object userData, HttpContext context, SuperHttpWebProcessor owner)
            {
                FCallback = callback;
                FState = userData;
                FContext = context;
                _serverChannel = owner;
            }

            private AsyncCallback FCallback;
            public AsyncCallback Callback { get { return FCallback; } }

            private bool FComplete;
            public bool Complete { get { return FComplete; } set { FComplete = value; } }

            private HttpContext FContext;
            public HttpContext Context { get { return FContext; } }

            private byte[] FData;
            public byte[] Data { get { return FData; } set { FData = value; } }

            private int FPos;
            public int CurrentPosition { get { return FPos; } set { FPos = value; } }

            private HttpHeaders FHeaders;
            public HttpHeaders Headers { get { return FHeaders; } set { FHeaders = value; } }

            private SuperHttpServerResponse FServerUserData;
            public SuperHttpServerResponse ServerUserData { get { return FServerUserData; } set { FServerUserData = value; } }

            private object FState;
            public object AsyncState { get { return FState; } }

            /// <summary>
            /// No wait handle is offered, so completion can be observed only through the callback
            /// or IsCompleted.
            /// </summary>
            public System.Threading.WaitHandle AsyncWaitHandle
            {
                get { return null; }
            }

            public bool CompletedSynchronously
            {
                get { return false; }
            }

            public bool IsCompleted
            {
                get { return FComplete; }
            }

			private readonly SuperHttpWebProcessor _serverChannel;
			/// <summary>
			/// Exposes the owning processor to the base channel code that receives this object.
			/// </summary>
			public ServerChannel ServerChannel { get { return _serverChannel; } }
		}
    }
}
