/*
 * Event data for a schema request made to a service instance by a client. The instance, client id
 * and target URL are fixed, while handlers may change the root URL and provide the Schema.
 */
using System;
using BranoMex.DataAbstract;
using BranoMex.DataAbstract.Schema;

namespace BranoMex.DataAbstract.Server
{
	public class HttpServiceSchemaRequestEventArgs : System.EventArgs
	{
		/// <summary>
		/// The instance is typed as object with no interface required, so handlers must cast it
		/// themselves.
		/// </summary>
		private readonly object fServiceInstance;
		private readonly string fTargetUrl;
		private readonly Guid fClientId;
		private string fRootUrl;
		private BranoMex.DataAbstract.Schema.Schema fSchema;

        public HttpServiceSchemaRequestEventArgs(object service, Guid clientId, string targetUrl, string rootUrl)
		{
			this.fServiceInstance = service;
			this.fClientId = clientId;
			this.fTargetUrl = targetUrl;
			this.fRootUrl = rootUrl;
			// Schema starts null until a handler sets it.
			this.fSchema = null;
		}

		public object ServiceInstance
		{
			get { return this.fServiceInstance; }
		}

		public string TargetUrl
		{
			get { return this.fTargetUrl; }
		}

		public Guid ClientId
		{
			get { return this.fClientId; }
		}

		public string RootUrl
		{
			get { return this.fRootUrl; }
			set { this.fRootUrl = value; }
		}

		public BranoMex.DataAbstract.Schema.Schema Schema
		{
			get { return this.fSchema; }
			set { this.fSchema = value; }
		}
	}
}
