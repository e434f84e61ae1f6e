/*
 * Plain exception for errors in an API request, with an optional inner exception; it adds no
 * members of its own.
 */
using System;

namespace BranoMex.SDK.Server.HttpApi
{
    public class ApiRequestException : Exception
    {
        public ApiRequestException(string message) : base(message)
        {
        }

        public ApiRequestException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
