/*
 * Runs the client side of the SuperHttp protocol over an abstract HTTP transport that subclasses
 * supply through DispatchRequest, CancelRequest and ResetConnection. Activate stores the target
 * URL and client id and starts a background thread running MainChannelLoop; callers then use
 * WaitConnected. DispatchMessage sends a framed package, registers a waiting slot keyed by package
 * id, and blocks until ProcessResponse fills that slot or the request timeout passes. ProcessEvent
 * hands event payloads to registered receivers, either inline or through EventThreadPool.
 * fDispatchLock serialises dispatch calls, fWaitingRequests guards the pending-request table, and
 * fLock guards the receiver list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Net.Sockets;
using System.IO;
using BranoMex.SDK.Helpers;
using BranoMex.SDK.Rodl;
using BranoMex.SDK.Exceptions;

namespace BranoMex.SDK
{
  /// <summary>
  /// One-byte package kind codes; in replies the first byte carries the kind.
  /// </summary>
  public static class SuperHttpPackageKind
  {
    public const byte Hello = 0;
    public const byte Goodbye = 1;
    public const byte Package = 2;
    public const byte Error = 3;
    public const byte Options = 4;
    public const byte AsyncWait = 5;
    public const byte Reconnecting = 6;
    public const byte Reconnected = 7;

    /// <summary>
    /// Values 0 to 5 pass; 6 and 7 do not.
    /// </summary>
    public static bool IsValid(byte value)
    {
      return value <= AsyncWait;
    }
  }

  public abstract partial class SuperHttpClientChannelWorker
  {
    #region private implementation
    private const string DefaultUserAgent = "Remoting SDK for .NET Client";

    private const int DefaultConnectTimeout = 10000;
    private const int DefaultHttpTimeout = 10000;
    private const int DefaultRequestTimeout = 90000;
    private const int DefaultReconnectTimeout = 2000;

    /// <summary>
    /// Source of package ids; only changed under the fWaitingRequests lock.
    /// </summary>
    private int fPackageCounter;
    private byte[] _clientIdBytes;
    /// <summary>
    /// Pending requests keyed by package id. DispatchMessage adds and removes entries, and
    /// ProcessResponse completes them.
    /// </summary>
    private readonly Dictionary<int, SuperHttpClientWaitingRequest> fWaitingRequests;
    private readonly object fDispatchLock;
    /// <summary>
    /// Serialises Activate and Deactivate so a start and a stop cannot interleave.
    /// </summary>
    private readonly object fConnectionCheckLock;
    private Thread fWaitingThread;
    private int fRemoteMaxPackageSize;
    /// <summary>
    /// Reset by Activate; WaitConnected blocks on it for up to ConnectTimeout milliseconds.
    /// </summary>
    private readonly ManualResetEvent fConnectWait;
    private volatile bool fStop;
    private volatile bool _active;
    private volatile bool fIsConnected;
    private bool fIsReconnectNotificationSupported;
    private readonly LinkedList<IEventReceiver> fEventReceiverList;
    private readonly object fLock;
    private string fTargetUrl;
    private Exception fListenerException;
    internal SuperHttpClientChannel fOwner;

    #endregion private implementation

    protected SuperHttpClientChannelWorker()
    {
      fPackageCounter = 0;
      _clientIdBytes = new byte[16];
      fWaitingRequests = new Dictionary<int, SuperHttpClientWaitingRequest>();
      fEventReceiverList = new LinkedList<IEventReceiver>();
      fStop = false;
      fDispatchLock = new object();
      fConnectionCheckLock = new object();
      fConnectWait = new ManualResetEvent(false);
      fLock = new object();
      fListenerException = null;
      fConnectTimeout = DefaultConnectTimeout;
      fRequestTimeout = 60000;
      fHttpTimeout = DefaultHttpTimeout;
      fMaxPackageSize = 10 * 1024 * 1024;
      fUseEventThreadPool = true;
      fUserAgent = DefaultUserAgent;
    }

    #region Events
    private IThreadPool fEventThreadPool;
    public IThreadPool EventThreadPool
    {
      get { return fEventThreadPool; }
      set { fEventThreadPool = value; }
    }

    /// <summary>
    /// Carries one copy of an event payload to every registered receiver.
    /// </summary>
    private class SuperHttpEventCallback
    {
      private readonly SuperHttpClientChannelWorker _owner;
      private readonly byte[] _packageData;

      public SuperHttpEventCallback(byte[] packageData, SuperHttpClientChannelWorker owner)
      {
        _packageData = packageData;
        _owner = owner;
      }

      public void Execute(ThreadPool pool)
      {
        // Holding fLock for the whole loop makes Register and Unregister wait until this dispatch
        // ends.
        lock (_owner.fLock)
        {
          if (_owner.fEventReceiverList != null)
          {
            foreach (var eventReceiver in _owner.fEventReceiverList)
            {
              try
              {
                // Each receiver gets its own stream over the same bytes, so one reader's position
                // does not affect the next. A receiver that throws is skipped without stopping the
                // rest.
                eventReceiver.Dispatch(new MemoryStream(_packageData));
              }
              catch (Exception)
              {
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Copies the payload from offset to the end of the package. Example: a 30-byte package with
    /// offset 21 gives a 9-byte array.
    /// </summary>
    private void ProcessEvent(byte[] package, int offset)
    {
      var packageData = new byte[package.Length - offset];
      Array.Copy(package, offset, packageData, 0, packageData.Length);

      var handler = new SuperHttpEventCallback(packageData, this);

      // Runs synchronously on the calling thread when pooling is off.
      if (!UseEventThreadPool)
      {
        handler.Execute(null);
        return;
      }

      // The constructor turns pooling on, so a pool must be assigned before events arrive unless
      // UseEventThreadPool is set false.
      if (fEventThreadPool == null)
        throw new Exception("No thread pool assigned");

      fEventThreadPool.QueueItem(handler.Execute);
    }

    private bool fUseEventThreadPool = false;
    #endregion

    #region Threads and connections
    public bool UseEventThreadPool
    {
      get { return fUseEventThreadPool; }
      set { fUseEventThreadPool = value; }
    }

    public bool IsConnected
    {
      get { return fIsConnected; }
    }

    private int fMaxPackageSize;
    public int MaxPackageSize
    {
      get { return fMaxPackageSize; }
      set { fMaxPackageSize = value; }
    }


    private int fConnectTimeout;
    public int ConnectTimeout
    {
      get { return fConnectTimeout; }
      set { fConnectTimeout = value; }
    }

    private int fRequestTimeout;
    public int RequestTimeout
    {
      get { return fRequestTimeout; }
      set { fRequestTimeout = value; }
    }

    private int fHttpTimeout;
    public int HttpTimeout
    {
      get { return fHttpTimeout; }
      set { fHttpTimeout = value; }
    }

    private string fUserAgent;
    public string UserAgent
    {
      get { return fUserAgent; }
      set { fUserAgent = value; }
    }
    #endregion Threads and connections

    #region Protocol core

    protected abstract void InternalActivate();
    protected abstract void InternalDeactivate();

    protected abstract void ResetConnection(bool waitingThread);
    protected abstract byte[] DispatchRequest(bool waitingThread, byte[] request, int timeout);
    protected abstract void CancelRequest(bool waitingThread);

    protected string TargetUrl
    {
      get { return fTargetUrl; }
    }

    /// <summary>
    /// Does nothing if already active. The client id is kept as 16 bytes because it heads every
    /// outgoing package.
    /// </summary>
    public void Activate(string targetUrl, Guid clientId)
    {
      lock (fConnectionCheckLock)
      {
        if (_active)
        {
          return;
        }

        _active = true;
        InternalActivate();

        fTargetUrl = targetUrl;

        _clientIdBytes = clientId.ToByteArray();

        // Cleared so a following WaitConnected waits for the new connection rather than seeing a
        // stale signal.
        fConnectWait.Reset();

        fStop = false;

        fWaitingThread = new Thread(MainChannelLoop);
        fWaitingThread.IsBackground = true;
        fWaitingThread.Start();
      }
    }

    /// <summary>
    /// Does nothing if inactive. Sets fStop and aborts the waiting-side request so the loop thread
    /// can leave.
    /// </summary>
    public void Deactivate()
    {
      lock (fConnectionCheckLock)
      {
        if (!_active)
        {
          return;
        }

        _active = false;
        fStop = true;

        CancelRequest(true);

        var waitingThread = fWaitingThread;
        if (waitingThread != null)
        {
          // Cancels again every 10 ms in case the thread began a new wait after the previous
          // abort.
          while (!waitingThread.Join(10))
          {
            CancelRequest(true);
          }
        }
        fWaitingThread = null;

        fIsConnected = false;

        InternalDeactivate();
      }
    }

    /// <summary>
    /// Drops the dispatch transport and restarts the whole channel with the same client id.
    /// WaitConnected(true) makes a failed reconnect throw to the caller.
    /// </summary>
    private void ResetConnection()
    {
      ResetConnection(false);
      
      Deactivate();
      Activate(fTargetUrl, new Guid(_clientIdBytes));
      WaitConnected(true);
    }

    /// <summary>
    /// A timeout throws SuperChannelTimeoutException when throwOnError is set and otherwise just
    /// returns. If the event was set but the channel is not connected, fListenerException (when
    /// present) supplies the error message.
    /// </summary>
    public void WaitConnected(bool throwOnError)
    {
      if (!fConnectWait.WaitOne(fConnectTimeout, false))
      {
        if (throwOnError)
        {
          throw new SuperChannelTimeoutException();
        }

        return;
      }

      if (IsConnected)
        return;

      if (!throwOnError)
        return;

      var exc = fListenerException;
      if (exc != null)
      {
        throw new SuperChannelException("SuperHttp connection error: " + exc.Message, exc);
      }

      throw new SuperChannelException("Unknown SuperHttp connection error");
    }

    private byte[] CreateRequestTemplate()
    {
      // 17 bytes: the client id, then a kind byte left at 0, which is Hello.
      var request = new byte[1 + 16];

      for (var i = 0; i < 16; i++)
      {
        request[i] = _clientIdBytes[i];
      }

      return request;
    }

    /// <summary>
    /// The whole exchange, including retries, is bounded by RequestTimeout, and the pending slot is
    /// removed in every outcome.
    /// </summary>
    public void DispatchMessage(Stream request, IMessage response)
    {
      // Only the payload is checked here, not the 21-byte header.
      if (request.Length > fRemoteMaxPackageSize)
      {
        throw new SuperChannelTooLargeException("Package must be < " + fRemoteMaxPackageSize.ToString() + " bytes");
      }

      // Layout: bytes 0 to 15 hold the client id, byte 16 the kind, bytes 17 to 20 the package id,
      // and the payload starts at byte 21.
      var httpRequest = new byte[1 + 16 + 4 + (int)request.Length];

      for (var i = 0; i < 16; i++)
      {
        httpRequest[i] = _clientIdBytes[i];
      }

      httpRequest[16] = SuperHttpPackageKind.Package;
      request.Position = 0;
      request.Read(httpRequest, 1 + 16 + 4, (int)request.Length);

      int packageId;
      SuperHttpClientWaitingRequest waitingRequest;

      lock (fWaitingRequests)
      {
        // Keeps ids at 1 or more; after the counter overflows to a negative value it restarts at
        // 1.
        fPackageCounter += 1;
        if (fPackageCounter < 1)
          fPackageCounter = 1;

        packageId = fPackageCounter;
        waitingRequest = new SuperHttpClientWaitingRequest();
        fWaitingRequests.Add(packageId, waitingRequest);
      }

      // Little-endian. Example: id 258 is written as 0x02, 0x01, 0x00, 0x00.
      httpRequest[1 + 16] = (byte)packageId;
      httpRequest[1 + 16 + 1] = (byte)(packageId >> 8);
      httpRequest[1 + 16 + 2] = (byte)(packageId >> 16);
      httpRequest[1 + 16 + 3] = (byte)(packageId >> 24);

      try
      {
        bool needRetry;
        // Deadline for reconnect attempts. It is checked only when a reconnect is needed, not
        // before the first send.
        var operationTimeout = DateTime.UtcNow + TimeSpan.FromMilliseconds(fRequestTimeout);

        do
        {
          needRetry = false;
          var needReset = false;
          var needReconnect = false;

          try
          {
            lock (fDispatchLock)
            {
              var reply = DispatchRequest(false, httpRequest, fHttpTimeout);

              if ((reply != null) && (reply.Length >= 1 + 4 + 1))
              {
                // An Error reply with 0 at offset 5 leads to a full channel restart and a resend
                // of the same package.
                needReset = (reply[0] == SuperHttpPackageKind.Error) && (reply[1 + 4] == 0);
              }
            }
          }
          catch (SuperChannelException)
          {
          }
          catch (ConnectionClosedException)
          {
            // A SuperChannelException from the transport is ignored and the loop goes on to wait
            // for the response; a closed connection instead triggers a reconnect.
            needReconnect = true;
          }
          catch (SocketException exc)
          {
            // 10061 is the Winsock connection-refused code; it fails at once without retrying.
            if (exc.ErrorCode == 10061)
            {
              throw new SuperChannelException("Connection refused", exc);
            }

            needReconnect = true;
          }

          if (needReconnect)
          {
            // Once the deadline has passed, the reconnect attempts stop and the call times out.
            if (DateTime.UtcNow > operationTimeout)
            {
              throw new SuperChannelTimeoutException();
            }

            // Only the dispatch-side transport is renewed; the channel stays active.
            ResetConnection(false);
            needRetry = true;
          }
          else
            if (needReset)
            {
              // A full restart also blocks until connected and throws if connecting fails.
              ResetConnection();
              needRetry = true;
            }
        } while (needRetry);

        // The response arrives separately through ProcessResponse, not in the dispatch reply.
        if (!waitingRequest.WaitHandle.WaitOne(fRequestTimeout, false))
        {
          throw new SuperChannelTimeoutException();
        }

        // A slot that is signalled without a response carries a server error code: 0 means invalid
        // client id, 1 means the queue is full.
        if (waitingRequest.Response == null)
        {
          switch (waitingRequest.Error)
          {
            case 0:
              throw new SuperChannelException("Invalid client Id");
            case 1:
              throw new SuperChannelException("SuperChannel Queue is full");
            default:
              throw new SuperChannelException("Unknown error");
          }
        }

        waitingRequest.Response.Position = 0;

        // The bytes are copied into a new stream so the after-receive hook can replace or alter it
        // before it is parsed.
        if (fOwner._HasAfterReceiveStream)
        {
          Stream responseStream = new MemoryStream(waitingRequest.Response.ToArray());
          fOwner._TriggerAfterReceiveStream(ref responseStream);
          responseStream.Position = 0;
          response.ReadFromStream(responseStream);
        }
        else
        {
          response.ReadFromStream(waitingRequest.Response);
        }
      }
      finally
      {
        // Runs even on timeout or error, so a late ProcessResponse finds no slot for this id.
        lock (fWaitingRequests)
        {
          fWaitingRequests.Remove(packageId);
        }
        waitingRequest.WaitHandle.Close();
      }
    }

    /// <summary>
    /// Responses for ids no longer pending are dropped, for example after their caller has timed
    /// out.
    /// </summary>
    private void ProcessResponse(int packageId, MemoryStream stream)
    {
      lock (fWaitingRequests)
      {
        SuperHttpClientWaitingRequest waitingRequest;
        if (fWaitingRequests.TryGetValue(packageId, out waitingRequest))
        {
          waitingRequest.Error = 0;
          waitingRequest.Response = stream;
          waitingRequest.WaitHandle.Set();
        }
      }
    }

    /// <summary>
    /// Sends the four ASCII bytes R, O, D and L with no client-id header and parses the reply as a
    /// RODL library.
    /// </summary>
    public RodlLibrary RetrieveRodl(string targetUrl, Guid connectionId)
    {
      var request = new byte[4];

      request[0] = (byte)'R';
      request[1] = (byte)'O';
      request[2] = (byte)'D';
      request[3] = (byte)'L';

      var needDeactivate = false;

      // An inactive channel is activated just for this call and deactivated again in the finally
      // block. This also starts and stops the waiting thread.
      if (!_active)
      {
        Activate(targetUrl, connectionId);
        needDeactivate = true;
      }

      byte[] reply;

      try
      {
        lock (fDispatchLock)
        {
          // No OnBeforeRequest/OnAfterReceive - this is just RODL requests processong
          reply = DispatchRequest(false, request, fHttpTimeout);
        }
      }
      finally
      {
        if (needDeactivate)
        {
          Deactivate();
        }
      }

      return new RodlLibrary(new MemoryStream(reply));
    }
    #endregion

    #region Event handling
    /// <summary>
    /// Duplicates are ignored, so each receiver gets each event once.
    /// </summary>
    public void RegisterEventReceiver(IEventReceiver receiver)
    {
      lock (fLock)
      {
        if (!fEventReceiverList.Contains(receiver))
        {
          fEventReceiverList.AddLast(receiver);
        }
      }
    }

    public void UnregisterEventReceiver(IEventReceiver receiver)
    {
      lock (fLock)
      {
        if (fEventReceiverList.Contains(receiver))
        {
          fEventReceiverList.Remove(receiver);
        }
      }
    }
    #endregion
  }
}
