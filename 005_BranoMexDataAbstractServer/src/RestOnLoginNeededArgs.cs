/*
 * Event data for authenticating a REST request. The URL, user name and password are not copied:
 * they are read from the wrapped request each time they are accessed. A handler reports the result
 * through LoginSuccessful.
 */
using System;
using System.Data.Common;
using System.Runtime.Serialization.Formatters;
using BranoMex.SDK.Server;
using BranoMex.DataAbstract;
using BranoMex.DataAbstract.Schema;
using BranoMex.DataAbstract.Utils;
using BranoMex.SDK;



namespace BranoMex.DataAbstract.Server
{
    public class RestOnLoginNeededArgs : EventArgs
    {
        private readonly IHttpRequest fRequest;
        private readonly Guid fClientId;
        private bool fLoginSuccessful;


        public RestOnLoginNeededArgs(IHttpRequest request, Guid clientId)
        {
            fRequest = request;
            fClientId = clientId;
            // Defaults to false, so the login counts as failed unless a handler sets it to true.
            fLoginSuccessful = false;
        }

        public IHttpRequest Request { get { return fRequest; } }
        public Guid ClientId { get { return fClientId; } }
        /// <summary>
        /// The constructor accepts a null request, but these three properties then throw
        /// NullReferenceException when read.
        /// </summary>
        public string TargetUrl { get { return fRequest.TargetUrl; } }
        public string Username { get { return fRequest.AuthUsername; } }
        public string Password { get { return fRequest.AuthPassword; } }
        public bool LoginSuccessful { get { return fLoginSuccessful; } set { fLoginSuccessful = value; } }
    }
}
