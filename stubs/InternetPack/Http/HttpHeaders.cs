// Stand-in for the maker's HTTP library (BranoMex.InternetPack.Http): the header block of an
// HTTP/1.1 request or response, read from and written to a Connection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace BranoMex.InternetPack.Http
{
    public class HttpHeader
    {
        public HttpHeader(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// The first line (request or status line) and the header fields, in order; names compare
    /// without case.
    /// </summary>
    public class HttpHeaders : IEnumerable<HttpHeader>
    {
        private readonly List<HttpHeader> fHeaders = new List<HttpHeader>();

        public string FirstHeader { get; set; }
        public string RequestType { get; set; }
        public string RequestPath { get; set; }
        public string RequestVersion { get; private set; }
        public int ResponseCode { get; private set; }
        public string ResponseText { get; private set; }

        public int Count { get { return fHeaders.Count; } }

        public void SetRequestHeader(string version, string method, string path)
        {
            FirstHeader = String.Format("{0} {1} HTTP/{2}", method, path, version);
            ParseFirstLine();
        }

        public void SetResponseHeader(string version, int code, string text)
        {
            FirstHeader = String.Format(CultureInfo.InvariantCulture, "HTTP/{0} {1} {2}", version, code, text);
            ParseFirstLine();
        }

        /// <summary>Splits FirstHeader into method, path and version, or version, code and text.</summary>
        public bool ParseFirstLine()
        {
            RequestType = RequestPath = RequestVersion = ResponseText = null;
            ResponseCode = 0;
            if (String.IsNullOrEmpty(FirstHeader))
                return false;
            var parts = FirstHeader.Split(new[] { ' ' }, 3);
            if (parts.Length < 2)
                return false;
            if (parts[0].StartsWith("HTTP/", StringComparison.Ordinal))
            {
                RequestVersion = parts[0].Substring(5);
                int code;
                if (!Int32.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out code))
                    return false;
                ResponseCode = code;
                ResponseText = parts.Length > 2 ? parts[2] : String.Empty;
                return true;
            }
            if (parts.Length < 3 || !parts[2].StartsWith("HTTP/", StringComparison.Ordinal))
                return false;
            RequestType = parts[0];
            RequestPath = parts[1];
            RequestVersion = parts[2].Substring(5);
            return true;
        }

        public HttpHeader this[string name]
        {
            get
            {
                foreach (var header in fHeaders)
                    if (String.Equals(header.Name, name, StringComparison.OrdinalIgnoreCase))
                        return header;
                return null;
            }
        }

        public string GetHeaderValue(string name)
        {
            var header = this[name];
            return header == null ? null : header.Value;
        }

        /// <summary>Sets the field, replacing one of that name; a null value removes it.</summary>
        public void SetHeaderValue(string name, string value)
        {
            var header = this[name];
            if (value == null)
            {
                if (header != null)
                    fHeaders.Remove(header);
            }
            else if (header != null)
                header.Value = value;
            else
                fHeaders.Add(new HttpHeader(name, value));
        }

        public void AddHeader(string name, string value)
        {
            fHeaders.Add(new HttpHeader(name, value));
        }

        public void Clear()
        {
            fHeaders.Clear();
            FirstHeader = null;
            ParseFirstLine();
        }

        public string ContentType
        {
            get { return GetHeaderValue("Content-Type"); }
            set { SetHeaderValue("Content-Type", value); }
        }

        /// <summary>The Content-Length field, or -1 when there is none.</summary>
        public long ContentLength
        {
            get
            {
                long length;
                return Int64.TryParse(GetHeaderValue("Content-Length"), NumberStyles.Integer, CultureInfo.InvariantCulture, out length) ? length : -1;
            }
            set { SetHeaderValue("Content-Length", value < 0 ? null : value.ToString(CultureInfo.InvariantCulture)); }
        }

        public bool Chunked
        {
            get { return String.Equals(GetHeaderValue("Transfer-Encoding"), "chunked", StringComparison.OrdinalIgnoreCase); }
        }

        /// <summary>Whether the connection stays open after this message (HTTP/1.1 unless "Connection: close").</summary>
        public bool KeepAlive
        {
            get
            {
                string connection = GetHeaderValue("Connection");
                if (connection != null)
                    return connection.IndexOf("keep-alive", StringComparison.OrdinalIgnoreCase) >= 0;
                return RequestVersion == "1.1";
            }
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append(FirstHeader).Append("\r\n");
            foreach (var header in fHeaders)
                sb.Append(header.Name).Append(": ").Append(header.Value).Append("\r\n");
            sb.Append("\r\n");
            return sb.ToString();
        }

        public void WriteToConnection(Connection connection)
        {
            var bytes = Encoding.ASCII.GetBytes(ToString());
            connection.Send(bytes, 0, bytes.Length);
        }

        /// <summary>Reads the first line and the fields up to the empty line; false when the peer closed first.</summary>
        public bool ReadFromConnection(Connection connection)
        {
            fHeaders.Clear();
            string line;
            do
            {
                line = connection.ReadLine();
                if (line == null)
                    return false;
            }
            while (line.Length == 0);
            FirstHeader = line;
            ParseFirstLine();
            while (!String.IsNullOrEmpty(line = connection.ReadLine()))
            {
                int colon = line.IndexOf(':');
                if (colon > 0)
                    fHeaders.Add(new HttpHeader(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim()));
            }
            return line != null;
        }

        public IEnumerator<HttpHeader> GetEnumerator()
        {
            return fHeaders.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
