// Stand-in for the maker's socket library (BranoMex.InternetPack): the listening half, a TCP
// server on System.Net.Sockets that hands each accepted connection to its subclass.
using System;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;

namespace BranoMex.InternetPack
{
    /// <summary>
    /// Listens on Port (every address) while Active; each accepted socket becomes a Connection
    /// (TLS when SslOptions is enabled) passed to HandleConnection on a thread of its own.
    /// </summary>
    public abstract class Server : Component
    {
        private TcpListener fListener;

        public int Port { get; set; }

        /// <summary>TLS of the accepted connections: when Enabled, each speaks TLS with its certificate.</summary>
        public SslConnectionFactory SslOptions { get; set; } = new SslConnectionFactory();

        public bool Active
        {
            get { return fListener != null; }
            set
            {
                if (value)
                    Open();
                else
                    Close();
            }
        }

        public virtual void Open()
        {
            if (fListener != null)
                return;
            var listener = new TcpListener(IPAddress.Any, Port);
            listener.Start();
            fListener = listener;
            listener.BeginAcceptSocket(Accepted, listener);
        }

        public virtual void Close()
        {
            var listener = fListener;
            fListener = null;
            if (listener != null)
                listener.Stop();
        }

        protected abstract void HandleConnection(Connection connection);

        private void Accepted(IAsyncResult result)
        {
            var listener = (TcpListener)result.AsyncState;
            Socket socket;
            try
            {
                socket = listener.EndAcceptSocket(result);
            }
            catch (Exception)
            {
                // The listener was stopped.
                return;
            }
            try
            {
                listener.BeginAcceptSocket(Accepted, listener);
            }
            catch (Exception)
            {
            }
            socket.NoDelay = true;
            try
            {
                var connection = new Connection(socket);
                if (SslOptions != null && SslOptions.Enabled)
                    connection.ReplaceStream(SslOptions.AuthenticateAsServer(connection));
                HandleConnection(connection);
            }
            catch (Exception)
            {
                socket.Close();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Close();
            base.Dispose(disposing);
        }
    }
}
