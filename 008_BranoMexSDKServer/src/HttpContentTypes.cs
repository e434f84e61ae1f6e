namespace BranoMex.SDK.Server
{
  internal static class HttpContentTypes
  {
    // MIME Content types to be returned when `Content-Type` has not been manually set earlier.

    public const string PLAIN_TEXT = "text/plain; charset=utf-8";

    /// <summary>
    /// All text types here declare UTF-8 as their charset.
    /// </summary>
    public const string HTML = "text/html; charset=utf-8";

    public const string XML = "text/xml; charset=utf-8";

    public const string ICON = "image/x-icon";
  }
}
