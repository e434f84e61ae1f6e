/*
 * Holds CORS request and response header names with default response values: any origin, a fixed
 * list of methods and headers, and a preflight cache age of one day.
 */
namespace BranoMex.SDK.Server
{
  internal static class HttpCorsConstants
  {
    public const string HEADER_ORIGIN = "Origin";
    public const string HEADER_ALLOWED_ORIGIN = "Access-Control-Allow-Origin";
    public const string DEFAULT_ALLOWED_ORIGIN = "*";

    public const string HEADER_REQUEST_METHODS = "Access-Control-Request-Method";
    public const string HEADER_ALLOWED_METHODS = "Access-Control-Allow-Methods";
    /// <summary>
    /// Sent as one comma-separated header value, so it lists MERGE, HEAD and OPTIONS alongside the
    /// common verbs.
    /// </summary>
    public const string DEFAULT_ALLOWED_METHODS = "GET, POST, PUT, MERGE, DELETE, HEAD, OPTIONS";

    public const string HEADER_REQUEST_HEADERS = "Access-Control-Request-Headers";
    public const string HEADER_ALLOWED_HEADERS = "Access-Control-Allow-Headers";
    public const string DEFAULT_ALLOWED_HEADERS = "Content-Type, User-Agent, Authorization, Access-Token, X-Requested-With"; // Safari iOS don't allow Accept

    public const string HEADER_MAX_AGE = "Access-Control-Max-Age";
    /// <summary>
    /// Text form of DEFAULT_MAX_AGE used as a header value; the two must stay equal.
    /// </summary>
    public const string DEFAULT_MAX_AGE_STRING = "86400";
    public const int DEFAULT_MAX_AGE = 86400; // 60 seconds * 60 minutes * 24 hours
  }
}
