/*
 * Event data for an HTTP login attempt. The request and client id are fixed, the target URL and
 * credentials are read from the request, and handlers report the outcome through LoginSuccessful.
 */
using System;
using BranoMex.SDK;

namespace BranoMex.DataAbstract.Server
{
	public class HttpLoginEventArgs : System.EventArgs
	{
		private readonly IHttpRequest fRequest;
		private readonly Guid fClientId;
		private bool fLoginSuccessful;

        public HttpLoginEventArgs(IHttpRequest request, Guid clientId)
		{
			this.fRequest = request;
            this.fClientId = clientId;
            // LoginSuccessful starts false and stays false unless a handler sets it.
            this.fLoginSuccessful = false;
		}

        public IHttpRequest Request
        {
            get { return this.fRequest; }
        }

        public Guid ClientId
        {
            get { return this.fClientId; }
        }

        public string TargetUrl
        {
            // Not cached: every call reads the stored request's current value.
            get { return this.fRequest.TargetUrl; }
        }

        public string Username
        {
            get { return this.fRequest.AuthUsername; }
        }

        public string Password
        {
            get { return this.fRequest.AuthPassword; }
        }

        public bool LoginSuccessful
        {
            get { return fLoginSuccessful; }
            set { fLoginSuccessful = value; }
        }
	}
}
