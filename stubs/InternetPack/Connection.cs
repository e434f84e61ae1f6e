// Stand-in for the maker's socket library (BranoMex.InternetPack): a connection over
// System.Net sockets, with TLS through SslStream. Only the members this repository calls.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace BranoMex.InternetPack
{
    /// <summary>
    /// One socket connection, plain or TLS. Receive blocks until the requested count arrived,
    /// the peer closed or the timeout passed (then TimedOut is set); it returns what it got.
    /// Dispose hands a pooled connection back to its pool, Close always closes.
    /// </summary>
    public class Connection : IDisposable
    {
        private readonly Socket fSocket;
        private Stream fStream;
        private int fTimeout = 60;
        private bool fTimeoutEnabled = true;
        private bool fClosed;

        public Connection(Socket socket)
            : this(socket, new NetworkStream(socket, false))
        {
        }

        public Connection(Socket socket, Stream stream)
        {
            fSocket = socket;
            fStream = stream;
            LastUsed = DateTime.UtcNow;
            ApplyTimeout();
        }

        public event EventHandler OnBytesSent;
        public event EventHandler OnBytesReceived;

        public Socket DataSocket { get { return fSocket; } }
        public Stream Stream { get { return fStream; } }
        public long BytesSent { get; private set; }
        public long BytesReceived { get; private set; }
        public bool TimedOut { get; private set; }
        public DateTime LastUsed { get; private set; }
        internal ConnectionPool Pool { get; set; }
        internal string PoolKey { get; set; }

        /// <summary>Timeout in seconds for each send and receive.</summary>
        public int Timeout
        {
            get { return fTimeout; }
            set { fTimeout = value; ApplyTimeout(); }
        }

        public bool TimeoutEnabled
        {
            get { return fTimeoutEnabled; }
            set { fTimeoutEnabled = value; ApplyTimeout(); }
        }

        private void ApplyTimeout()
        {
            int ms = fTimeoutEnabled && fTimeout > 0 ? fTimeout * 1000 : 0;
            fSocket.ReceiveTimeout = ms;
            fSocket.SendTimeout = ms;
        }

        /// <summary>True while the socket is open and the peer has not closed it.</summary>
        public bool Connected
        {
            get
            {
                if (fClosed || !fSocket.Connected)
                    return false;
                try
                {
                    return !(fSocket.Poll(0, SelectMode.SelectRead) && fSocket.Available == 0);
                }
                catch (SocketException)
                {
                    return false;
                }
                catch (ObjectDisposedException)
                {
                    return false;
                }
            }
        }

        public void ResetStatistics()
        {
            BytesSent = 0;
            BytesReceived = 0;
        }

        /// <summary>Wraps the stream, for example in an SslStream once TLS is negotiated.</summary>
        public void ReplaceStream(Stream stream)
        {
            fStream = stream;
        }

        public void Send(byte[] buffer, int offset, int count)
        {
            fStream.Write(buffer, offset, count);
            fStream.Flush();
            BytesSent += count;
            LastUsed = DateTime.UtcNow;
            OnBytesSent?.Invoke(this, EventArgs.Empty);
        }

        public void Send(byte[] buffer)
        {
            Send(buffer, 0, buffer.Length);
        }

        /// <summary>Sends count bytes from the stream's position (all that is left when count is negative).</summary>
        public void SendFromStream(Stream stream, int count)
        {
            var buffer = new byte[8192];
            int left = count < 0 ? int.MaxValue : count;
            while (left > 0)
            {
                int read = stream.Read(buffer, 0, Math.Min(buffer.Length, left));
                if (read <= 0)
                    break;
                Send(buffer, 0, read);
                left -= read;
            }
        }

        public void SendFromStream(Stream stream)
        {
            SendFromStream(stream, -1);
        }

        public int Receive(byte[] buffer, int offset, int count)
        {
            int total = 0;
            TimedOut = false;
            try
            {
                while (total < count)
                {
                    int read = fStream.Read(buffer, offset + total, count - total);
                    if (read <= 0)
                        break;
                    total += read;
                    BytesReceived += read;
                    OnBytesReceived?.Invoke(this, EventArgs.Empty);
                }
            }
            catch (IOException e)
            {
                var socketError = e.InnerException as SocketException;
                if (socketError == null || (socketError.SocketErrorCode != SocketError.TimedOut && socketError.SocketErrorCode != SocketError.WouldBlock))
                    throw;
                TimedOut = true;
            }
            LastUsed = DateTime.UtcNow;
            return total;
        }

        /// <summary>Reads one line ended by CR LF (or LF), without the end; null when the peer closed first.</summary>
        public string ReadLine()
        {
            var line = new StringBuilder();
            var one = new byte[1];
            while (true)
            {
                if (Receive(one, 0, 1) != 1)
                    return line.Length > 0 ? line.ToString() : null;
                if (one[0] == '\n')
                    break;
                line.Append((char)one[0]);
            }
            if (line.Length > 0 && line[line.Length - 1] == '\r')
                line.Length--;
            return line.ToString();
        }

        /// <summary>Shuts the connection down; a reader blocked on it returns.</summary>
        public void Disconnect()
        {
            try
            {
                if (fSocket.Connected)
                    fSocket.Shutdown(SocketShutdown.Both);
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        public void Close()
        {
            if (fClosed)
                return;
            fClosed = true;
            Disconnect();
            try { fStream.Dispose(); } catch (IOException) { }
            fSocket.Close();
        }

        public void Dispose()
        {
            if (Pool != null && Connected)
                Pool.Release(this);
            else
                Close();
        }
    }

    /// <summary>A read-only stream over the next Length bytes of a connection.</summary>
    public class BoundIncomingStream : Stream
    {
        private readonly Connection fConnection;
        private readonly long fLength;
        private long fPosition;

        public BoundIncomingStream(Connection connection, int length)
        {
            fConnection = connection;
            fLength = length;
        }

        public override bool CanRead { get { return true; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return false; } }
        public override long Length { get { return fLength; } }
        public override long Position { get { return fPosition; } set { throw new NotSupportedException(); } }

        public override int Read(byte[] buffer, int offset, int count)
        {
            count = (int)Math.Min(count, fLength - fPosition);
            if (count <= 0)
                return 0;
            int read = fConnection.Receive(buffer, offset, count);
            fPosition += read;
            return read;
        }

        public override void Flush() { }
        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
        public override void SetLength(long value) { throw new NotSupportedException(); }
        public override void Write(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
    }
}
