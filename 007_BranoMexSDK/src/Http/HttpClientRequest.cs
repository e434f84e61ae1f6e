/*
 * Prepares the header of an outgoing client request. Callers set the URL, proxy flag and method
 * through properties, then call FinalizeHeader, which writes the HTTP/1.1 request line and the
 * Host header.
 */
using System;
using System.Text;
using BranoMex.SDK.Exceptions;
using Encoding = System.Text.Encoding;
using StringBuilder = System.Text.StringBuilder;

namespace BranoMex.SDK.Http
{
	public class HttpClientRequest : HttpOutgoingRequestResponse
	{
		private UrlParser fUrl;
		private bool fUseProxy;
		private RequestType fRequestType;
		
		public HttpClientRequest()
		{
			fRequestType = RequestType.Get;
			fUrl = new UrlParser();
		}
		
		protected override bool Client
		{
			get { return true; }
		}
		
		protected override bool Server
		{
			get { return false; }
		}
		
		public UrlParser Url
		{
			get { return fUrl; }
			set { fUrl = value; }
		}
		
		public bool UseProxy
		{
			get { return fUseProxy; }
			set { fUseProxy = value; }
		}
		
		public RequestType RequestType
		{
			get { return fRequestType; }
			set { fRequestType = value; }
		}
		
		public override void FinalizeHeader()
		{
			// Base finalization runs first, so the request line and Host set below are written
			// after it.
			base.FinalizeHeader();

			string _method;
			switch (fRequestType)
			{
				case RequestType.Get:	_method = "GET"; break;
				case RequestType.Post:	_method = "POST"; break;
				case RequestType.Put:	_method = "PUT"; break;
				case RequestType.Delete: _method = "DELETE"; break;
				case RequestType.Head:	_method = "HEAD"; break;
				// Any RequestType value outside the five listed aborts header finalization.
				default:
					throw new HttpHeaderException("Invalid Request Type specified");
			}
			
			// Without a proxy the request target is the URL's path and params; through a proxy it
			// is the full URL string.
			Header.SetRequestHeader("1.1", _method, !fUseProxy ? fUrl.PathAndParams : fUrl.ToString());
			Header.SetHeaderValue("Host", fUrl.HostnameAndPort);
		}
	}
}
