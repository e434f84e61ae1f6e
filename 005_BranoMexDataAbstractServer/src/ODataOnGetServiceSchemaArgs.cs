/*
 * Carries one schema request from the code that raises the event to its handlers. The service,
 * client id and target URL are fixed at construction. RootUrl and Schema are writable, so a
 * handler can supply a schema and change the root URL for the caller to read back afterwards.
 */
using System;
using System.Data.Common;
using System.Runtime.Serialization.Formatters;
using BranoMex.SDK.Server;
using BranoMex.DataAbstract;
using BranoMex.DataAbstract.Schema;
using BranoMex.DataAbstract.Utils;



namespace BranoMex.DataAbstract.Server
{
    public class ODataOnGetServiceSchemaArgs : EventArgs
    {
        private readonly object fService;
        private readonly string fTargetUrl;
        private readonly Guid fClientId;
        private string fRootUrl;
        private Schema.Schema fSchema;


        public ODataOnGetServiceSchemaArgs(object service, Guid clientId, string targetUrl, string rootUrl)
        {
            fService = service;
            fClientId = clientId;
            fTargetUrl = targetUrl;
            fRootUrl = rootUrl;
            // Schema starts empty, so anyone reading it after the event gets null unless a handler
            // assigned one.
            fSchema = null;
        }


        public object ServiceInstance { get { return fService; } }
        public string TargetUrl { get { return fTargetUrl; } }
        public Guid ClientId { get { return fClientId; } }
        public string RootUrl { get { return fRootUrl; } set { fRootUrl = value; } }
        public Schema.Schema Schema { get { return fSchema; } set { fSchema = value; } }
    }
}
