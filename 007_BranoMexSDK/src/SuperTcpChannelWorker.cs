namespace BranoMex.SDK
{
    using System;
    using System.IO;
    using System.Threading;
    using BranoMex.InternetPack;
    using BranoMex.SDK.Exceptions;
    using BranoMex.SDK.Helpers;

    /// <summary>A package received over a super TCP connection: its id and data.</summary>
    public class SuperTcpPackage : SCPackage
    {
    }

    /// <summary>A package sent over a super TCP connection that waits for its acknowledgement.</summary>
    public class SuperTcpOutgoingPackage : SCOutgoingPackage
    {
    }

    /// <summary>
    /// The super TCP protocol, for both ends of one persistent connection. Each frame is a kind
    /// byte, a big-endian package id and length, then the data. After the hello frames (client id
    /// and largest package each side accepts) both sides send data frames: requests with new
    /// positive ids from the client, replies under the request's id, events with new negative ids
    /// from the server. Unless SkipAck is set every data frame is acknowledged, or refused with a
    /// NoAck carrying an error code (0: too large). Pings keep an idle link open.
    /// </summary>
    public abstract class SuperTcpChannelWorker : AsyncWorker
    {
        private const byte KIND_DATA = 1;
        private const byte KIND_ACK = 2;
        private const byte KIND_NOACK = 3;
        private const byte KIND_PING = 4;
        private const byte KIND_HELLO = 5;
        private const int HEADER_SIZE = 9;
        private const int TIMER_INTERVAL = 5000;
        public const byte NOACK_TOO_LARGE = 0;

        private readonly object fSendLock = new object();
        private int fLastId;
        private int fRemoteMaxPackageSize = Int32.MaxValue;
        private Timer fTimer;
        private DateTime fLastSent;
        private int fDone;

        protected SuperTcpChannelWorker(object owner)
            : base(owner)
        {
            AckWaitTimeout = 60000;
            LastData = DateTime.UtcNow;
        }

        public bool IsServer { get; set; }
        public bool SkipAck { get; set; }
        /// <summary>Milliseconds an event may wait for its acknowledgement.</summary>
        public int AckWaitTimeout { get; set; }
        public Guid ClientId { get; set; }
        /// <summary>When data last went over the connection, in UTC.</summary>
        public DateTime LastData { get; protected set; }

        /// <summary>The largest package this side accepts.</summary>
        public virtual int MaxPackageLen
        {
            get { return 10 * 1024 * 1024; }
        }

        protected abstract void IncomingData(SuperTcpPackage package);

        /// <summary>Called once the hello frames set ClientId.</summary>
        protected virtual void SetupClientConnection()
        {
        }

        /// <summary>Called when the connection is ready for data.</summary>
        protected virtual void SetupMainLoop()
        {
        }

        protected virtual void UnknownNoAck(int id, byte errorCode)
        {
        }

        /// <summary>An event sent by the server now waits for its acknowledgement.</summary>
        protected virtual void WaitingForAck(int id, SuperTcpEventPackage package)
        {
        }

        protected virtual void ReceivedAck(int id)
        {
        }

        /// <summary>Runs every few seconds while connected; pings an otherwise silent link.</summary>
        protected virtual void TimerCallback(object state)
        {
            if ((DateTime.UtcNow - fLastSent).TotalMilliseconds >= TIMER_INTERVAL * 2)
            {
                try
                {
                    SendFrame(KIND_PING, 0, null);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>Starts the hello exchange and the receive loop on a background thread.</summary>
        public override void Setup()
        {
            var thread = new Thread(Run) { IsBackground = true, Name = "SuperTcp worker" };
            thread.Start();
        }

        /// <summary>Stops the timer and releases the connection; runs once.</summary>
        public override void Done()
        {
            if (Interlocked.Exchange(ref fDone, 1) != 0)
                return;
            var timer = fTimer;
            fTimer = null;
            if (timer != null)
                timer.Dispose();
            base.Done();
        }

        /// <summary>
        /// Sends data under the given id, or under a new one when id is 0; returns the id used.
        /// </summary>
        public int SendPackage(int id, byte[] data)
        {
            if (data.Length > fRemoteMaxPackageSize)
                throw new SuperChannelTooLargeException(String.Format("Package must be < {0} bytes", fRemoteMaxPackageSize));
            if (id == 0)
                id = IsServer ? Interlocked.Decrement(ref fLastId) : Interlocked.Increment(ref fLastId);
            if (IsServer && id < 0 && !SkipAck)
                WaitingForAck(id, new SuperTcpEventPackage { Id = id, Data = data, Time = DateTime.UtcNow });
            SendFrame(KIND_DATA, id, data);
            LastData = DateTime.UtcNow;
            return id;
        }

        public int SendPackage(int id, Stream data)
        {
            return SendPackage(id, StreamHelpers.StreamToBuffer(data));
        }

        private void SendFrame(byte kind, int id, byte[] data)
        {
            var frame = new byte[HEADER_SIZE + (data == null ? 0 : data.Length)];
            frame[0] = kind;
            var buffer = new byte[4];
            BinHelpers.Int32ToBigEndianBuffer(id, buffer);
            Array.Copy(buffer, 0, frame, 1, 4);
            BinHelpers.Int32ToBigEndianBuffer(data == null ? 0 : data.Length, buffer);
            Array.Copy(buffer, 0, frame, 5, 4);
            if (data != null)
                Array.Copy(data, 0, frame, HEADER_SIZE, data.Length);
            var connection = DataConnection;
            if (connection == null)
                throw new SuperChannelException("Not connected");
            lock (fSendLock)
            {
                try
                {
                    connection.Send(frame, 0, frame.Length);
                }
                catch (Exception e) when (e is IOException || e is System.Net.Sockets.SocketException || e is ObjectDisposedException)
                {
                    throw new SuperChannelException("Connection lost", e);
                }
            }
            fLastSent = DateTime.UtcNow;
        }

        private bool ReadFrame(out byte kind, out int id, out byte[] data, int maxLength)
        {
            kind = 0;
            id = 0;
            data = null;
            var header = new byte[HEADER_SIZE];
            if (DataConnection.Receive(header, 0, HEADER_SIZE) != HEADER_SIZE)
                return false;
            kind = header[0];
            var buffer = new byte[4];
            Array.Copy(header, 1, buffer, 0, 4);
            id = BinHelpers.Int32FromBigEndianBuffer(buffer);
            Array.Copy(header, 5, buffer, 0, 4);
            int length = BinHelpers.Int32FromBigEndianBuffer(buffer);
            if (length < 0)
                return false;
            if (length > maxLength)
            {
                // Too large: the data is read off and dropped, so the next frame is found again.
                var skip = new byte[8192];
                while (length > 0)
                {
                    int read = DataConnection.Receive(skip, 0, Math.Min(skip.Length, length));
                    if (read <= 0)
                        return false;
                    length -= read;
                }
                return true;
            }
            data = new byte[length];
            return DataConnection.Receive(data, 0, length) == length;
        }

        private byte[] HelloData()
        {
            var data = new byte[20];
            Array.Copy(ClientId.ToByteArray(), data, 16);
            var buffer = new byte[4];
            BinHelpers.Int32ToBigEndianBuffer(MaxPackageLen, buffer);
            Array.Copy(buffer, 0, data, 16, 4);
            return data;
        }

        private bool ReadHello()
        {
            byte kind;
            int id;
            byte[] data;
            if (!ReadFrame(out kind, out id, out data, 64) || kind != KIND_HELLO || data == null || data.Length != 20)
                return false;
            var guid = new byte[16];
            Array.Copy(data, guid, 16);
            var remoteId = new Guid(guid);
            if (!IsServer || remoteId != Guid.Empty)
                ClientId = remoteId;
            var buffer = new byte[4];
            Array.Copy(data, 16, buffer, 0, 4);
            fRemoteMaxPackageSize = BinHelpers.Int32FromBigEndianBuffer(buffer);
            return true;
        }

        private void Run()
        {
            try
            {
                var connection = DataConnection;
                connection.TimeoutEnabled = false;
                if (IsServer)
                {
                    if (!ReadHello())
                        return;
                    if (ClientId == Guid.Empty)
                        ClientId = Guid.NewGuid();
                    SendFrame(KIND_HELLO, 0, HelloData());
                }
                else
                {
                    SendFrame(KIND_HELLO, 0, HelloData());
                    if (!ReadHello())
                        return;
                }
                SetupClientConnection();
                fTimer = new Timer(OnTimer, null, TIMER_INTERVAL, TIMER_INTERVAL);
                SetupMainLoop();
                MainLoop();
            }
            catch (Exception)
            {
                // A broken or closed connection ends the worker.
            }
            finally
            {
                Done();
            }
        }

        private void OnTimer(object state)
        {
            if (fDone == 0)
                TimerCallback(state);
        }

        private void MainLoop()
        {
            while (fDone == 0)
            {
                byte kind;
                int id;
                byte[] data;
                if (!ReadFrame(out kind, out id, out data, MaxPackageLen))
                    return;
                switch (kind)
                {
                    case KIND_DATA:
                        if (data == null)
                        {
                            SendFrame(KIND_NOACK, id, new byte[] { NOACK_TOO_LARGE });
                            break;
                        }
                        LastData = DateTime.UtcNow;
                        if (!SkipAck)
                            SendFrame(KIND_ACK, id, null);
                        var package = new SuperTcpPackage { Id = id, Data = data };
                        if (IsServer)
                            System.Threading.ThreadPool.QueueUserWorkItem(s => Deliver(package));
                        else
                            Deliver(package);
                        break;
                    case KIND_ACK:
                        ReceivedAck(id);
                        break;
                    case KIND_NOACK:
                        ReceivedAck(id);
                        UnknownNoAck(id, data != null && data.Length > 0 ? data[0] : NOACK_TOO_LARGE);
                        break;
                }
            }
        }

        private void Deliver(SuperTcpPackage package)
        {
            try
            {
                IncomingData(package);
            }
            catch (Exception)
            {
                // A package nobody waits for any more is dropped.
            }
        }
    }
}
