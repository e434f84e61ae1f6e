/*
 * Exception pairing an HTTP status code with an error text; all four constructors funnel into the
 * HttpStatusCode overload with an inner exception, which builds the message and keeps both parts
 * separately.
 */
using System;
using System.Net;

namespace BranoMex.SDK.Exceptions
{
  [Serializable]
  public class HttpRequestInvalidException : Exception
	{
    private readonly HttpStatusCode fErrorCode;
    private readonly string fErrorMessage;


    /// <summary>
    /// The int is cast to HttpStatusCode without a range check, so a code with no named member,
    /// such as 499, is kept as is.
    /// </summary>
    [Obsolete("Provide error code using a System.Net.HttpStatusCode value")]
    public HttpRequestInvalidException(int errorCode, string errorMessage) :
      this((HttpStatusCode)errorCode, errorMessage)
    {
    }

    [Obsolete("Provide error code using a System.Net.HttpStatusCode value")]
    public HttpRequestInvalidException(int errorCode, string errorMessage, Exception innerException) :
      this((HttpStatusCode)errorCode, errorMessage, innerException)
    {
    }

    public HttpRequestInvalidException(HttpStatusCode errorCode, string errorMessage) :
      this(errorCode, errorMessage, null)
    {
    }

    /// <summary>
    /// The message is the numeric code, a space, then the text; for example, NotFound with
    /// "missing" gives "404 missing".
    /// </summary>
    public HttpRequestInvalidException(HttpStatusCode errorCode, string errorMessage, Exception innerException) :
      base(((int)errorCode).ToString() + " " + errorMessage, innerException)
    {
      fErrorCode = errorCode;
      // The raw text is kept apart so ErrorMessage returns it without the code prefix.
      fErrorMessage = errorMessage;
    }


    public HttpStatusCode ErrorCode
    {
      get { return fErrorCode; }
    }

    public string ErrorMessage
    {
      get { return fErrorMessage; }
    }

	}
}
