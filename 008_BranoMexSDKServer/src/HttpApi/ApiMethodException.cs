/*
 * Exception that pairs its message with an HTTP status code.
 */
using System;
using System.Net;

namespace BranoMex.SDK.Server.HttpApi
{
    public class ApiMethodException : Exception
    {
        private HttpStatusCode fErrorCode;

        /// <summary>
        /// With no arguments, the status is InternalServerError (500) and the message is null, so
        /// the base Exception supplies its default text.
        /// </summary>
        public ApiMethodException() : this(HttpStatusCode.InternalServerError, null)
        {
        }

        /// <summary>
        /// The form that takes only a status uses an empty message instead of null.
        /// </summary>
        public ApiMethodException(HttpStatusCode errorCode) : this(errorCode, "")
        {
        }

        public ApiMethodException(HttpStatusCode errorCode, string message) : base(message)
        {
            fErrorCode = errorCode;
        }

        public HttpStatusCode ErrorCode
        {
            get { return fErrorCode; }
            private set { fErrorCode = value; }
        }
    }
}
