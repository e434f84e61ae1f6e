/*
 * Holds the status and headers of one HTTP response part in memory and renders them as text: a
 * status line, then one "Name:value" line per header. The class is both the response and its own
 * header collection, so Header returns this and ContentType reads and writes through the same
 * indexer.
 */
using System.Net;
using System.Text;
using System.Collections.Generic;
using BranoMex.SDK.Server;
using BranoMex.SDK;

namespace BranoMex.DataAbstract.Server
{
    internal class ODataMimePartResponse : IHttpResponse, IHttpHeader
    {
        public int Code
        {
            get { return (int)HttpCode; }
            set { HttpCode = (HttpStatusCode)value; }
        }

        public string Status
        {
            get { return HttpCode.ToString(); }
            // Writes are discarded, and the status text is always derived from HttpCode.
            set { }
        }

        public string ContentType
        {
            get { return this["Content-Type"]; }
            set { this["Content-Type"] = value; }
        }

        private static string GetResponseHeader(string version, HttpStatusCode code)
        {
            // For code 404 and version "1.1" this gives "HTTP/1.1 404 NotFound", because the third
            // part is the enum member name rather than a reason phrase.
            return string.Format("HTTP/{0} {1} {2}", version, ((int)code).ToString(), code);
        }

        private string fVersion;
        #region IHttpResponse Implementation

        private Dictionary<string, string> fHeaders = new Dictionary<string, string>();

        public ODataMimePartResponse()
        {
            fVersion = "1.1";
        }

        public string RequestHttpVersion
        {
            get
            {
                return fVersion;
            }
            set
            {
                fVersion = value;
            }
        }

        public HttpStatusCode HttpCode { get; set; }
        public IHttpHeader Header { get { return this; } }

        /// <summary>
        /// A missing name reads as null, and setting an existing name replaces its value, so each
        /// name appears once. Lookups use the dictionary's default comparer, which is
        /// case-sensitive.
        /// </summary>
        public string this[string name]
        {
            get
            {
                if (fHeaders.ContainsKey(name))
                    return fHeaders[name];
                return null;
            }

            set
            {
                if (fHeaders.ContainsKey(name))
                    fHeaders[name] = value;
                else
                    fHeaders.Add(name, value);
            }
        }

        #endregion

        public override string ToString()
        {
            StringBuilder result = new StringBuilder();
            Store(result);
            return result.ToString();
        }

        public void Store(StringBuilder sb)
        {
            // A code of 0 means no status was set, so only the header lines are written.
            if (Code != 0)
            {
                sb.Append(GetResponseHeader(fVersion, HttpCode));
                sb.Append("\r\n");
            }

            if (fHeaders != null)
            {
                var lEnumerator = fHeaders.GetEnumerator();
                while (lEnumerator.MoveNext())
                {
                    var item = lEnumerator.Current;
                    // Names starting with '_' and null values are left out, so assigning null to a
                    // header hides it without removing it.
                    if ((!item.Key.StartsWith('_')) && (item.Value != null))
                        sb.Append(string.Format("{0}:{1}\r\n", item.Key, item.Value));
                }
            }
        }
    }
}
