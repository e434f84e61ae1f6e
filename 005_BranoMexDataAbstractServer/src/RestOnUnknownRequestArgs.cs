/*
 * Event data for a request that no other route handled. It exposes the request, the response, both
 * body streams and the path, all fixed at construction. A handler can read the incoming body and
 * write its own reply through the response objects.
 */
using System;
using System.Data.Common;
using System.IO;
using System.Runtime.Serialization.Formatters;
using BranoMex.SDK.Server;
using BranoMex.DataAbstract;
using BranoMex.DataAbstract.Schema;
using BranoMex.DataAbstract.Utils;
using BranoMex.SDK;



namespace BranoMex.DataAbstract.Server
{
    public class RestOnUnknownRequestArgs : EventArgs
    {
        private readonly IHttpRequest fRequest;
        private readonly IHttpResponse fResponse;
        private readonly Stream fRequestData;
        private readonly Stream fResponseData;
        /// <summary>
        /// The path is stored exactly as passed in; it is not worked out from the request here.
        /// </summary>
        private readonly string fPath;


        public RestOnUnknownRequestArgs(IHttpRequest request, IHttpResponse response, Stream requestData, Stream responseData, string path)
        {
            fRequest = request;
            fResponse = response;
            fRequestData = requestData;
            fResponseData = responseData;
            fPath = path;
        }

        public IHttpRequest Request { get { return fRequest; } }
        public IHttpResponse Response { get { return fResponse; } }
        public Stream RequestData { get { return fRequestData; } }
        public Stream ResponseData { get { return fResponseData; } }
        public string Path { get { return fPath; } }
    }
}
