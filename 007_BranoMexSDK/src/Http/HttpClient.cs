namespace BranoMex.SDK.Http
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.IO;
    using System.Net;
    using System.Text;
    using BranoMex.InternetPack;
    using BranoMex.InternetPack.Http;
    using BranoMex.SDK.Exceptions;

    public enum RequestType
    {
        Get,
        Post,
        Put,
        Delete,
        Head
    }

    /// <summary>Splits a URL into protocol, host, port, path and parameters.</summary>
    public class UrlParser
    {
        public UrlParser()
        {
        }

        public UrlParser(string url)
        {
            Parse(url);
        }

        public string Protocol { get; set; }
        public string Hostname { get; set; }
        public int Port { get; set; }
        public string Path { get; set; }
        public string Params { get; set; }

        public void Parse(string url)
        {
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
                throw new UrlParserException("Invalid URL: " + url);
            Protocol = uri.Scheme;
            Hostname = uri.Host;
            Port = uri.Port;
            Path = uri.AbsolutePath;
            // The query is kept without its leading '?'; PathAndParams puts it back.
            Params = uri.Query.Length > 0 ? uri.Query.Substring(1) : String.Empty;
        }

        public string PathAndParams
        {
            get { return String.IsNullOrEmpty(Params) ? Path : Path + "?" + Params; }
        }

        /// <summary>The host, with the port unless it is the protocol's default one.</summary>
        public string HostnameAndPort
        {
            get
            {
                // Uri gives the scheme in lower case. Port 8080 on http gives "host:8080", and
                // port 443 on https gives just "host".
                bool defaultPort = (Port == 80 && Protocol == "http") || (Port == 443 && Protocol == "https");
                return defaultPort ? Hostname : String.Format(CultureInfo.InvariantCulture, "{0}:{1}", Hostname, Port);
            }
        }

        public override string ToString()
        {
            return String.Format("{0}://{1}{2}", Protocol, HostnameAndPort, PathAndParams);
        }
    }

    /// <summary>An HTTP proxy the client sends its requests through.</summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class HttpProxySettings
    {
        [DefaultValue(false)]
        public bool UseProxy { get; set; }
        public string ProxyHost { get; set; }
        [DefaultValue(8080)]
        public int ProxyPort { get; set; } = 8080;

        public void CopyProperties(HttpProxySettings source)
        {
            UseProxy = source.UseProxy;
            ProxyHost = source.ProxyHost;
            ProxyPort = source.ProxyPort;
        }
    }

    /// <summary>Header and body of an outgoing HTTP request or response.</summary>
    public abstract class HttpOutgoingRequestResponse
    {
        private readonly HttpHeaders fHeader = new HttpHeaders();

        protected abstract bool Client { get; }
        protected abstract bool Server { get; }

        public HttpHeaders Header
        {
            get { return fHeader; }
        }

        /// <summary>The body; read from its position when sent, closed afterwards when CloseStream is set.</summary>
        public Stream ContentStream { get; set; }
        public bool CloseStream { get; set; } = true;
        public bool KeepAlive { get; set; } = true;

        public byte[] ContentBytes
        {
            get { return ContentStream == null ? null : Helpers.StreamHelpers.StreamToBuffer(ContentStream); }
            set { ContentStream = value == null ? null : new MemoryStream(value, false); }
        }

        public event EventHandler<TransferStartEventArgs> OnTransferStart;
        public event EventHandler<TransferEndEventArgs> OnTransferEnd;
        public event EventHandler<TransferProgressEventArgs> OnTransferProgress;

        public virtual void FinalizeHeader()
        {
            // Counts only the bytes from the stream's current position, so a partly read stream
            // sends just its remainder.
            long length = ContentStream == null ? 0 : ContentStream.Length - ContentStream.Position;
            Header.ContentLength = length;
            Header.SetHeaderValue("Connection", KeepAlive ? "keep-alive" : "close");
        }

        /// <summary>Writes header and body to the connection, raising the transfer events.</summary>
        public void WriteToConnection(Connection connection)
        {
            FinalizeHeader();
            Header.WriteToConnection(connection);
            if (ContentStream == null)
                return;
            long total = ContentStream.Length - ContentStream.Position;
            OnTransferStart?.Invoke(this, new TransferStartEventArgs(TransferDirection.Send, total));
            EventHandler progress = (s, e) => OnTransferProgress?.Invoke(this, new TransferProgressEventArgs(TransferDirection.Send, connection.BytesSent));
            connection.OnBytesSent += progress;
            try
            {
                connection.SendFromStream(ContentStream, (int)total);
            }
            finally
            {
                // The handler is detached even when sending fails, so a reused connection no
                // longer raises this request's progress.
                connection.OnBytesSent -= progress;
                if (CloseStream)
                    ContentStream.Dispose();
            }
            OnTransferEnd?.Invoke(this, new TransferEndEventArgs(TransferDirection.Send));
        }
    }

    /// <summary>
    /// The reply to an HttpClientRequest: status, header and body. A body of known length is read
    /// from the connection as ContentStream; a chunked one is read whole into ContentBytes.
    /// Disposing hands the connection back (or closes it when the server does not keep it open).
    /// </summary>
    public class HttpClientResponse : IDisposable
    {
        private readonly HttpHeaders fHeader;
        private Stream fContentStream;
        private byte[] fContentBytes;

        internal HttpClientResponse(Connection connection, HttpHeaders header, bool head)
        {
            DataConnection = connection;
            fHeader = header;
            // HEAD replies, 204 and 304 carry no body, so nothing is read even when a
            // Content-Length header is present.
            if (head || HttpCode == HttpStatusCode.NoContent || HttpCode == HttpStatusCode.NotModified)
                fContentBytes = new byte[0];
            else if (Chunked)
                fContentBytes = ReadChunked(connection);
            else if (header.ContentLength >= 0)
                fContentStream = new BoundIncomingStream(connection, (int)header.ContentLength);
            else
            {
                // With neither chunking nor a length, the body runs until the server closes the
                // connection.
                var all = new MemoryStream();
                var buffer = new byte[8192];
                int read;
                while ((read = connection.Receive(buffer, 0, buffer.Length)) > 0)
                    all.Write(buffer, 0, read);
                fContentBytes = all.ToArray();
            }
        }

        private static byte[] ReadChunked(Connection connection)
        {
            var result = new MemoryStream();
            while (true)
            {
                string line = connection.ReadLine();
                if (line == null)
                    throw new ConnectionClosedException();
                int semicolon = line.IndexOf(';');
                // The size is hex and any extension after ';' is ignored; "1a;x=y" gives 26 bytes.
                int size = Int32.Parse(semicolon < 0 ? line.Trim() : line.Substring(0, semicolon).Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                if (size == 0)
                {
                    // The zero-size chunk ends the body; trailer lines up to the empty line are
                    // read and dropped.
                    while (!String.IsNullOrEmpty(connection.ReadLine())) { }
                    return result.ToArray();
                }
                var chunk = new byte[size];
                if (connection.Receive(chunk, 0, size) != size)
                    throw new ConnectionClosedException(connection.TimedOut);
                result.Write(chunk, 0, size);
                // Drops the line break that follows each chunk's data.
                connection.ReadLine();
            }
        }

        public HttpHeaders Header
        {
            get { return fHeader; }
        }

        public HttpStatusCode HttpCode
        {
            get { return (HttpStatusCode)fHeader.ResponseCode; }
        }

        public bool Chunked
        {
            get { return fHeader.Chunked; }
        }

        public int ContentLength
        {
            // For a streamed body that has not yet been buffered, this is the header's
            // Content-Length.
            get { return fContentBytes != null ? fContentBytes.Length : (int)fHeader.ContentLength; }
        }

        public Connection DataConnection { get; private set; }

        public Stream ContentStream
        {
            // A buffered body gives a fresh stream on every call; a streamed body gives the same
            // stream each time, readable once.
            get { return fContentStream ?? new MemoryStream(fContentBytes, false); }
        }

        public byte[] ContentBytes
        {
            get
            {
                if (fContentBytes == null)
                {
                    var buffer = new byte[fHeader.ContentLength];
                    if (fContentStream.Read(buffer, 0, buffer.Length) != buffer.Length)
                        throw new ConnectionClosedException(DataConnection.TimedOut);
                    fContentBytes = buffer;
                }
                return fContentBytes;
            }
        }

        public string ContentString
        {
            get { return Encoding.UTF8.GetString(ContentBytes); }
        }

        public void Dispose()
        {
            if (DataConnection == null)
                return;
            // The rest of an unread body is skipped, so a kept connection starts at the next reply.
            if (fContentStream != null && fContentBytes == null)
            {
                var buffer = new byte[8192];
                while (fContentStream.Read(buffer, 0, buffer.Length) > 0) { }
            }
            if (fHeader.KeepAlive)
                DataConnection.Dispose();
            else
                DataConnection.Close();
            DataConnection = null;
        }
    }

    /// <summary>An HTTP/1.1 client over InternetPack connections, with keep-alive, TLS, proxy and authentication.</summary>
    public class HttpClient : IDisposable
    {
        private readonly TcpClient fTcpClient = new TcpClient();
        private readonly HttpProxySettings fProxySettings = new HttpProxySettings();
        private Connection fCurrent;

        public string UserAgent { get; set; }
        public bool KeepAlive { get; set; } = true;
        /// <summary>Timeout in seconds.</summary>
        public int Timeout { get; set; } = 60;
        public bool TimeoutEnabled { get; set; } = true;
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Bearer { get; set; }

        public bool UseConnectionPooling
        {
            get { return fTcpClient.UseConnectionPooling; }
            set { fTcpClient.UseConnectionPooling = value; }
        }

        public HttpProxySettings ProxySettings
        {
            get { return fProxySettings; }
        }

        public SslConnectionFactory SslOptions
        {
            get { return fTcpClient.SslOptions; }
        }

        private Connection Connect(UrlParser url)
        {
            fTcpClient.SslOptions.Enabled = url.Protocol == "https";
            // SSL is switched on or off per request by scheme, but a target host name, once set,
            // stays for later URLs on other hosts.
            if (fTcpClient.SslOptions.Enabled && String.IsNullOrEmpty(fTcpClient.SslOptions.TargetHostName))
                fTcpClient.SslOptions.TargetHostName = url.Hostname;
            var connection = fProxySettings.UseProxy
                ? fTcpClient.Connect(fProxySettings.ProxyHost, fProxySettings.ProxyPort)
                : fTcpClient.Connect(url.Hostname, url.Port);
            connection.TimeoutEnabled = TimeoutEnabled;
            connection.Timeout = Timeout;
            return connection;
        }

        /// <summary>Sends the request and returns the reply whatever its status; the caller disposes it.</summary>
        public HttpClientResponse TryDispatch(HttpClientRequest request)
        {
            request.UseProxy = fProxySettings.UseProxy;
            if (!String.IsNullOrEmpty(UserAgent))
                request.Header.SetHeaderValue("User-Agent", UserAgent);
            // A bearer token wins over user name and password. With neither, an Authorization
            // header already on the request is left as it is.
            if (!String.IsNullOrEmpty(Bearer))
                request.Header.SetHeaderValue("Authorization", "Bearer " + Bearer);
            else if (!String.IsNullOrEmpty(UserName))
                request.Header.SetHeaderValue("Authorization", "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(UserName + ":" + Password)));
            // The connection is kept alive only when both the request and the client allow it.
            request.KeepAlive = request.KeepAlive && KeepAlive;

            // Saved so a retry can resend the body from the same place. An unseekable body is
            // never retried, so the 0 is never used to rewind one.
            long start = request.ContentStream != null && request.ContentStream.CanSeek ? request.ContentStream.Position : 0;
            bool closeStream = request.CloseStream;
            // While attempts run, CloseStream is off so that WriteToConnection cannot dispose the
            // body after the first send and leave nothing to resend. The caller's choice is
            // applied once in the outer finally, and the flag stays false on the request
            // afterwards.
            request.CloseStream = false;
            try
            {
                // At most two attempts. Only the first may be retried, and only when it failed
                // with an I/O, socket or closed-connection error without timing out and the body
                // is absent or seekable; every other failure closes the connection and rethrows.
                for (int attempt = 0; ; attempt++)
                {
                    var connection = Connect(request.Url);
                    // Lets Abort reach the connection in use. It is cleared after every attempt,
                    // so Abort does nothing between requests.
                    fCurrent = connection;
                    try
                    {
                        request.WriteToConnection(connection);
                        var header = new HttpHeaders();
                        if (!header.ReadFromConnection(connection))
                            throw new ConnectionClosedException(connection.TimedOut);
                        // Interim 100 Continue replies are read past until a final status arrives
                        // or a header read fails.
                        while (header.ResponseCode == 100 && header.ReadFromConnection(connection)) { }
                        return new HttpClientResponse(connection, header, request.RequestType == RequestType.Head);
                    }
                    catch (Exception e) when (attempt == 0 && !connection.TimedOut && (e is IOException || e is System.Net.Sockets.SocketException || e is ConnectionClosedException)
                                              && (request.ContentStream == null || request.ContentStream.CanSeek))
                    {
                        // A kept-alive connection the server has meanwhile closed: once more on a new one.
                        connection.Close();
                        // Rewinds the body to where it stood on entry, so the second attempt sends
                        // the same bytes.
                        if (request.ContentStream != null)
                            request.ContentStream.Position = start;
                    }
                    catch
                    {
                        connection.Close();
                        throw;
                    }
                    finally
                    {
                        fCurrent = null;
                    }
                }
            }
            finally
            {
                if (closeStream && request.ContentStream != null)
                    request.ContentStream.Dispose();
            }
        }

        /// <summary>Sends the request; a reply other than 2xx raises HttpException.</summary>
        public HttpClientResponse Dispatch(HttpClientRequest request)
        {
            var response = TryDispatch(request);
            // The response is handed to the exception, not disposed here.
            if ((int)response.HttpCode < 200 || (int)response.HttpCode > 299)
                throw new HttpException(String.Format("HTTP error {0} {1}", (int)response.HttpCode, response.Header.ResponseText), response);
            return response;
        }

        /// <summary>Breaks off a request that is under way.</summary>
        public void Abort()
        {
            // Read once into a local, so the value checked is the one disconnected even if
            // fCurrent is cleared meanwhile.
            var current = fCurrent;
            if (current != null)
                current.Disconnect();
        }

        public void Dispose()
        {
            Abort();
            fTcpClient.Dispose();
        }
    }
}
