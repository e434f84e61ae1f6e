/*
 * Route errors in the HTTP API derive from ServerSetupException, so code catching that base type
 * also catches them.
 */
using System;
using BranoMex.SDK.Exceptions;

namespace BranoMex.SDK.Server.HttpApi
{
    public class ApiRouteException : ServerSetupException
    {
        public ApiRouteException(string message) : base(message)
        {
        }

        public ApiRouteException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
