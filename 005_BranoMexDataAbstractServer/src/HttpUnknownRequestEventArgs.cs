/*
 * Read-only event data bundling an HTTP request and its response, streams for the request and
 * response data, and a path string.
 */
using System;
using System.IO;
using BranoMex.SDK;
using BranoMex.SDK.Server;

namespace BranoMex.DataAbstract.Server
{
	public class HttpUnknownRequestEventArgs : System.EventArgs
	{
        private readonly IHttpRequest fRequest;
		private readonly IHttpResponse fResponse;
        private readonly Stream fRequestData;
        /// <summary>
        /// All five references are fixed at construction; only the objects they point to, such as
        /// the streams, can be read or written by handlers.
        /// </summary>
        private readonly Stream fResponseData;
        private readonly string fPath;

        /// <summary>
        /// None of the arguments is checked, so any of them may be null.
        /// </summary>
        public HttpUnknownRequestEventArgs(IHttpRequest request, IHttpResponse response, Stream requestData, Stream responseData, string path)
		{
			this.fRequest = request;
			this.fResponse = response;
			this.fRequestData = requestData;
			this.fResponseData = responseData;
			this.fPath = path;
		}

        public IHttpRequest Request
        {
            get { return this.fRequest; }
        }

		public IHttpResponse Response
		{
			get { return this.fResponse; }
		}

        public Stream RequestData
        {
            get { return this.fRequestData; }
        }

        public Stream ResponseData
        {
            get { return this.fResponseData; }
        }

        public string Path
        {
            get { return this.fPath; }
        }
	}
}
