/*
 * Exception that carries the HttpClientResponse it relates to, so handlers can inspect it through
 * Response.
 */
using System;
using BranoMex.SDK.Http;

namespace BranoMex.SDK.Exceptions
{
  [Serializable]
  public class HttpException : Exception
	{
    private readonly HttpClientResponse fResponse;

    /// <summary>
    /// No message reaches the base class, so Message falls back to the default System.Exception
    /// text.
    /// </summary>
    public HttpException(HttpClientResponse response)
    {
      // Stored as given, so Response may be null if the caller passed null.
      fResponse = response;
    }

    public HttpException(string message, HttpClientResponse response) : base(message)
    {
      fResponse = response;
    }

    public HttpException(string message, HttpClientResponse response, Exception innerException) : base(message, innerException)
    {
      fResponse = response;
    }


    public HttpClientResponse Response
    {
      get
      {
        return fResponse;
      }
    }
	}
}
