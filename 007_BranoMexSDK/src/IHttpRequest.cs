/*
 * An HTTP request with a header, method, content type and query string, a settable target URL, and
 * optional authentication username and password.
 */
namespace BranoMex.SDK
{
	public interface IHttpRequest : IRequest
	{
		IHttpHeader Header { get; }
		string Method { get; }
		string TargetUrl { get; set; }
		string ContentType { get; }
		string QueryString { get; }
		string GetQueryString(string value);
		bool UsesAuthentication { get;set; }
		string AuthUsername { get;set; }
		string AuthPassword { get;set; }
	}
}
