/*
 * Holds MIME type strings for API results, grouped as application, text and image types. The JSON,
 * XML, HTML and plain text types carry a UTF-8 charset parameter, while JavaScript and CSS do not.
 */
namespace BranoMex.SDK.Server.HttpApi
{
  public static class ApiResultContentType
  {
    /// <summary>
    /// Generic data.
    /// </summary>
    public const string Binary = "application/octet-stream";

    public const string JavaScript = "application/javascript";
    public const string Json = "application/json; charset=utf-8";
    public const string Pdf = "application/pdf";
    public const string Xml = "application/xml; charset=utf-8";

    public const string Css = "text/css";
    public const string Html = "text/html; charset=utf-8";
    public const string Text = "text/plain; charset=utf-8";

    public const string Gif = "image/gif";
    public const string Jpg = "image/jpeg";
    public const string Png = "image/png";
  }
}
