/*
 * Keeps header values in a Hashtable keyed by name, exposed as strings.
 */
namespace BranoMex.SDK
{
  class HttpHeader : System.Collections.Hashtable, IHttpHeader
  {
    internal HttpHeader()
    {
    }

    string IHttpHeader.this[string aName]
    {
      get
      {
        // Missing or non-string values yield null.
        return this[aName] as string;
      }
      set
      {
        this[aName] = value;
      }
    }
  }
}
