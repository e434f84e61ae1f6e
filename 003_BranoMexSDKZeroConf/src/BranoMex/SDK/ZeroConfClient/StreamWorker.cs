using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using BranoMex.SDK.Helpers;
#if !TouchUnit
#endif
using System.Threading;

namespace BranoMex.SDK.ZeroConfClient
{
    public class StreamWorker
    {
        #region Constructor and Destructor
        public StreamWorker(IStreamWorkerCallbacks callbacks, Stream stream)
        {
            this.fCallbacks = callbacks;
            this.fStream = stream;
        }
        #endregion

        #region Public methods
        /// <summary>Start waiting for new data</summary>
        public void Start()
        {
            if (fStarted) return;
            fStarted = true;
            this.fStart = 0;
            SendData(new byte[] { (byte)'R', (byte)'O', (byte)'S', (byte)'W' });
            fStream.BeginRead(fLength, 0, 4, this.cbWelcomeRead, null);
        }

        public int GenerateID(bool positive)
        {
            int result = 0;
            while (result == 0)
            {
                result = Math.Abs(Interlocked.Increment(ref fIdGen));
                if (!positive) result = -result;
            }
            return result;
        }

        public static void DecodePackage(byte[] data, int bytesToSkip, out string name, out KeyValuePair<string, byte[]>[] parameters)
        {
            BinaryReader rd = new BinaryReader(new MemoryStream(data, false));
            for (; bytesToSkip > 0; bytesToSkip--)
                rd.ReadBoolean();
            name = Encoding.UTF8.GetString(ReadLengthPrefixed(rd));
            var count = rd.ReadInt32();
            var list = new List<KeyValuePair<string, byte[]>>();
            for (int i = 0; i < count; i++)
            {
                var key = Encoding.UTF8.GetString(ReadLengthPrefixed(rd));
                list.Add(new KeyValuePair<string, byte[]>(key, ReadLengthPrefixed(rd)));
            }
            parameters = list.ToArray();
        }

        private static byte[] ReadLengthPrefixed(BinaryReader rd)
        {
            int len = rd.ReadInt32();
            if (len < 0 || len > rd.BaseStream.Length - rd.BaseStream.Position)
                throw new InvalidDataException("Invalid length in package");
            return rd.ReadBytes(len);
        }

        public static byte[] EncodePackage(string command, bool length, byte[] prefix, KeyValuePair<string, byte[]>[] parameters)
        {
            using (BinaryWriter wr = new BinaryWriter(new MemoryStream(), Encoding.UTF8))
            {
                if (length) wr.Write(0);
                byte[] bytes = Encoding.UTF8.GetBytes(command);
                if (prefix != null)
                    wr.Write(prefix);
                wr.Write(bytes.Length);
                wr.Write(bytes);
                if (parameters == null)
                    wr.Write(0);
                else
                {
                    wr.Write(parameters.Length);
                    for (int i = 0; i < parameters.Length; i++)
                    {
                        bytes = Encoding.UTF8.GetBytes(parameters[i].Key);
                        wr.Write(bytes.Length);
                        wr.Write(bytes);
                        wr.Write(parameters[i].Value.Length);
                        wr.Write(parameters[i].Value);
                    }
                }

                wr.Flush();
                if (length)
                {
                    wr.BaseStream.Position = 0;
                    wr.Write((int)(wr.BaseStream.Length - 4));
                }
                return ((System.IO.MemoryStream)wr.BaseStream).ToArray();
            }
        }

        public void SendControlPackage(string command, KeyValuePair<string, byte[]>[] parameters)
        {
            this.SendData(EncodePackage(command, true, new byte[4], parameters));
        }

        public void SendData(byte[] data)
        {
            lock (this.fStream)
            {
                if (fSending)
                    fSendQueue.Enqueue(data);
                else
                {
                    fSending = true;
                    fStream.BeginWrite(data, 0, data.Length, this.cbWrite, null);
                }
            }
        }
        #endregion

        #region Properties
        public Stream Stream { get { return fStream; } }
        public object UserData { get { return fUserData; } set { fUserData = value; } }
        #endregion

        #region Private methods
        private void ControlPackage(byte[] data)
        {
            string name;
            KeyValuePair<string, byte[]>[] parameters;
            DecodePackage(data, 4, out name, out parameters);
            switch (name)
            {
                case "SetMaxLength":
                    foreach (var item in parameters)
                        if (item.Key == "Length" && item.Value.Length >= 4)
                            fRemoteMaxLength = Int32FromBuffer(item.Value);
                break;
                default:
                    fCallbacks.ControlCommand(this, name, parameters);
                    break;
            }
        }

        #region Stream Callbacks
        private void cbWelcomeRead(IAsyncResult ar)
        {
            int read;
            try
            {
                read = fStream.EndRead(ar);
            }
            catch (ObjectDisposedException)
            {
                fCallbacks.Disconnected(this);
                return;
            }
            catch (IOException)
            {
                fCallbacks.Disconnected(this);
                return;
            }

            if (read == 0)
            {
                fCallbacks.Disconnected(this);
                return;
            }
            if (this.fStart + read < 4)
            {
                this.fStart += read;
                try
                {
                    fStream.BeginRead(fLength, this.fStart, 4 - fStart, this.cbWelcomeRead, null);
                }
                catch (ObjectDisposedException)
                {
                    fCallbacks.Disconnected(this);
                    return;
                }
                catch (IOException)
                {
                    fCallbacks.Disconnected(this);
                    return;
                }
                return;
            }
            if (fLength[0] != 'R' || fLength[1] != 'O' || fLength[2] != 'S' || fLength[3] != 'W')
            {
                fCallbacks.Disconnected(this);
                return;
            }
            try
            {
                this.fStart = 0;
                this.SendControlPackage("SetMaxLength", new KeyValuePair<string, byte[]>[] { new KeyValuePair<string, byte[]>("Length", BranoMex.SDK.Helpers.BinHelpers.Int32ToBuffer(this.fMaxLength)) });
                fStream.BeginRead(fLength, 0, 4, this.cbReadLength, null);
            }
            catch (ObjectDisposedException)
            {
                fCallbacks.Disconnected(this);
                return;
            }
            catch (IOException)
            {
                fCallbacks.Disconnected(this);
                return;
            }
        }

        private void cbReadLength(IAsyncResult ar)
        {
            int read;
            try
            {
                read = fStream.EndRead(ar);
            }
            catch (ObjectDisposedException)
            {
                fCallbacks.Disconnected(this);
                return;
            }
            catch (IOException)
            {
                fCallbacks.Disconnected(this);
                return;
            }

            if (read == 0)
            {
                fCallbacks.Disconnected(this);
                return;
            }

            if (this.fStart + read < 4)
            {
                this.fStart += read;
                try
                {
                    fStream.BeginRead(this.fLength, this.fStart, 4 - this.fStart, this.cbReadLength, null);
                }
                catch (ObjectDisposedException)
                {
                    fCallbacks.Disconnected(this);
                    return;
                }
                catch (IOException)
                {
                    fCallbacks.Disconnected(this);
                    return;
                }
                return;
            }

            int length = StreamWorker.Int32FromBuffer(fLength);
            if (length > fMaxLength)
            {
                fCallbacks.Disconnected(this);
                return;
            }
            byte[] data = new byte[length > 0 ? length : 0];

            try
            {
                if (length <= 0)
                {
                    fCallbacks.Data(this, new byte[0]);
                    this.fStart = 0;
                    fStream.BeginRead(fLength, 0, 4, this.cbReadLength, null);
                }
                else
                {
                    this.fStart = 0;
                    fStream.BeginRead(data, fStart, data.Length, this.cbRead, data);
                }
            }
            catch (ObjectDisposedException)
            {
                fCallbacks.Disconnected(this);
                return;
            }
            catch (IOException)
            {
                fCallbacks.Disconnected(this);
                return;
            }
        }

        private void cbRead(IAsyncResult ar)
        {
            byte[] data = (byte[])ar.AsyncState;
            int read;
            try
            {
                read = fStream.EndRead(ar);
            }
            catch (ObjectDisposedException)
            {
                fCallbacks.Disconnected(this);
                return;
            }
            catch (IOException)
            {
                fCallbacks.Disconnected(this);
                return;
            }

            if (read == 0 && this.fStart < data.Length)
            {
                fCallbacks.Disconnected(this);
                return;
            }

            if (this.fStart + read < data.Length)
            {
                this.fStart += read;
                try
                {
                    fStream.BeginRead(data, this.fStart, data.Length - fStart, this.cbRead, data);
                }
                catch (ObjectDisposedException)
                {
                    fCallbacks.Disconnected(this);
                }
                catch (IOException)
                {
                    fCallbacks.Disconnected(this);
                }
                return;
            }

            if (data.Length > 8 && data[0] == 0 && data[1] == 0 && data[2] == 0 && data[3] == 0)
            {
                try
                {
                    this.ControlPackage(data);
                }
                catch (InvalidDataException)
                {
                    fCallbacks.Disconnected(this);
                    return;
                }
                catch (EndOfStreamException)
                {
                    fCallbacks.Disconnected(this);
                    return;
                }
            }
            else
                fCallbacks.Data(this, data);

            try
            {
                this.fStart = 0;
                fStream.BeginRead(fLength, 0, 4, this.cbReadLength, null);
            }
            catch (ObjectDisposedException)
            {
                fCallbacks.Disconnected(this);
                return;
            }
            catch (IOException)
            {
                fCallbacks.Disconnected(this);
                return;
            }
        }

        private void cbWrite(IAsyncResult ar)
        {
            try
            {
                fStream.EndWrite(ar);
            }
            catch (ObjectDisposedException)
            {
                fCallbacks.Disconnected(this);
                return;
            }
            catch (IOException)
            {
                fCallbacks.Disconnected(this);
                return;
            }

            lock (fStream)
            {
                if (fSendQueue.Count > 0)
                {
                    byte[] data = fSendQueue.Dequeue();
                    try
                    {
                        fStream.BeginWrite(data, 0, data.Length, this.cbWrite, null);
                    }
                    catch (IOException)
                    {
                        fCallbacks.Disconnected(this);
                        return;
                    }
                    catch (ObjectDisposedException)
                    {
                        fCallbacks.Disconnected(this);
                        return;
                    }
                }
                else
                    fSending = false;
            }
        }
        #endregion
        #endregion

        #region Static Methods
        public static int Int32FromBuffer(Byte[] buffer)
        {
            return buffer[0] + (buffer[1] * 0x100) + (buffer[2] * 0x10000) + (buffer[3] * 0x1000000);
        }
        #endregion

        #region Public fields
        public int RemoteMaxLength { get { return fRemoteMaxLength; } set { fRemoteMaxLength = value; } }
        public int MaxLength { get { return fMaxLength; } set { fMaxLength = value; } }
        #endregion

        #region Private fields
        private Stream fStream;
        private Object fUserData;
        private Queue<byte[]> fSendQueue = new Queue<byte[]>();
        private IStreamWorkerCallbacks fCallbacks;
        byte[] fLength = new byte[4];

        private int fIdGen;
        private volatile bool fSending;
        private int fStart;
        private bool fStarted;

        private int fRemoteMaxLength = -1;
        private int fMaxLength = 0x1000 * 0x100;
        #endregion
    }
}
