/*
 * Provides the client side of message dispatch. The base channel sends a message synchronously
 * through a subclass's IntDispatch, and resends it whenever a login or exception handler asks. The
 * asynchronous path runs that same synchronous Dispatch on a thread-pool work item. AsyncDispatch
 * clones the channel unless it implements IMultiThreadAwareChannel, and the nested
 * ThreadDispatcher disposes that clone when its work ends. Event handlers live in private delegate
 * fields so CopyProperties can hand them to clones. A header dictionary with its own Clone sits
 * alongside.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System.Security.Cryptography;
using System.ComponentModel;

namespace BranoMex.SDK
{
  public abstract class ClientChannel : Channel, IClientChannel
  {
    #region Status
    /// <summary>
    /// Set only while IntDispatch runs inside Dispatch; CheckChannelStatus throws while it is true,
    /// so a second Dispatch on the same instance during a call fails instead of waiting.
    /// </summary>
    bool fIsBusy;

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public bool IsBusy { get { return fIsBusy; } private set { fIsBusy = value; } }
    #endregion

    #region Copy Properties
    /// <summary>
    /// Gives another instance the same target and subscribers; delegates are immutable, so later
    /// subscriptions on either instance do not affect the other.
    /// </summary>
    protected virtual void CopyProperties(ClientChannel source)
    {
      base.CopyProperties(source);
      this.TargetUri = source.TargetUri;
      fOnException = source.fOnException;
      fOnLoginNeeded = source.fOnLoginNeeded;
      fOnTransferStart = source.fOnTransferStart;
      fOnTransferProgress = source.fOnTransferProgress;
      fOnTransferEnd = source.fOnTransferEnd;
    }
    /// <summary>
    /// AsyncDispatch casts the result to ClientChannel, so implementations must return one.
    /// </summary>
    public abstract object Clone();
    #endregion

    #region Events & Event Support Functions
    /// <summary>
    /// Explicit backing fields let CopyProperties assign whole handler lists to another instance.
    /// </summary>
    private EventHandler<TransferStartEventArgs> fOnTransferStart;
    private EventHandler<TransferEndEventArgs> fOnTransferEnd;
    private EventHandler<TransferProgressEventArgs> fOnTransferProgress;
    private EventHandler<LoginNeededEventArgs> fOnLoginNeeded;
    private EventHandler<RequestExceptionEventArgs> fOnException;

    public event EventHandler<TransferStartEventArgs> OnTransferStart
    {
      add { fOnTransferStart = Delegate.Combine(fOnTransferStart, value) as EventHandler<TransferStartEventArgs>; }
      remove { fOnTransferStart = Delegate.Remove(fOnTransferStart, value) as EventHandler<TransferStartEventArgs>; }
    }

    public event EventHandler<TransferEndEventArgs> OnTransferEnd
    {
      add { fOnTransferEnd = Delegate.Combine(fOnTransferEnd, value) as EventHandler<TransferEndEventArgs>; }
      remove { fOnTransferEnd = Delegate.Remove(fOnTransferEnd, value) as EventHandler<TransferEndEventArgs>; }
    }

    public event EventHandler<TransferProgressEventArgs> OnTransferProgress
    {
      add { fOnTransferProgress = Delegate.Combine(fOnTransferProgress, value) as EventHandler<TransferProgressEventArgs>; }
      remove { fOnTransferProgress = Delegate.Remove(fOnTransferProgress, value) as EventHandler<TransferProgressEventArgs>; }
    }

    public event EventHandler<LoginNeededEventArgs> OnLoginNeeded
    {
      add { fOnLoginNeeded = Delegate.Combine(fOnLoginNeeded, value) as EventHandler<LoginNeededEventArgs>; }
      remove { fOnLoginNeeded = Delegate.Remove(fOnLoginNeeded, value) as EventHandler<LoginNeededEventArgs>; }
    }

    public event EventHandler<RequestExceptionEventArgs> OnException
    {
      add { fOnException = Delegate.Combine(fOnException, value) as EventHandler<RequestExceptionEventArgs>; }
      remove { fOnException = Delegate.Remove(fOnException, value) as EventHandler<RequestExceptionEventArgs>; }
    }

    /// <summary>
    /// Lets subclasses skip progress wiring when nobody listens; IpClientChannel checks it before
    /// hooking connection events.
    /// </summary>
    protected bool HasOnTransferProgress
    {
      get { return fOnTransferProgress != null; }
    }

    protected void TriggerOnTransferStart(TransferDirection direction, long total)
    {
      if (fOnTransferStart != null)
        fOnTransferStart(this, new TransferStartEventArgs(direction, total));
    }

    protected void TriggerOnTransferEnd(TransferDirection direction)
    {
      if (fOnTransferEnd != null)
        fOnTransferEnd(this, new TransferEndEventArgs(direction));
    }

    protected void TriggerOnTransferProgress(TransferDirection direction, long current)
    {
      if (fOnTransferProgress != null)
        fOnTransferProgress(this, new TransferProgressEventArgs(direction, current));
    }

    /// <summary>
    /// With no subscriber the login counts as failed, so Dispatch rethrows the session error;
    /// several subscribers share one args object and the last value written decides.
    /// </summary>
    protected void TriggerOnLoginNeeded(Exception exception, out bool loginSuccessful)
    {
      if (fOnLoginNeeded == null)
        loginSuccessful = false;
      else
      {
        LoginNeededEventArgs args = new LoginNeededEventArgs(exception);
        fOnLoginNeeded(this, args);
        loginSuccessful = args.LoginSuccessful;
      }
    }

    /// <summary>
    /// handled is the handler's Retry flag, not merely whether a handler ran; false makes Dispatch
    /// rethrow, true makes it resend.
    /// </summary>
    protected void TriggerOnException(Exception exception, out bool handled)
    {
      if (fOnException == null)
        handled = false;
      else
      {
        var args = new RequestExceptionEventArgs(exception);
        fOnException(this, args);
        handled = args.Retry;
      }
    }
    #endregion

    #region Target
    private Uri fTargetUri;

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public virtual Uri TargetUri { get { return fTargetUri; } set { fTargetUri = value; } }

    [Category("Channel")]
    public string TargetUrl
    {
      get { return TargetUri != null ? TargetUri.AbsoluteUri : null; }
      // Null or empty clears the target; any other string must be an absolute URI or the Uri
      // constructor throws.
      set { TargetUri = String.IsNullOrEmpty(value) ? null : new Uri(value); }
    }

    public static IClientChannel ChannelMatchingTargetUri(Uri uri)
    {
      IClientChannel channel = ClientChannelTypeManager.CreateClientChannelForProtocol(uri.Scheme);
      channel.TargetUri = uri;
      return channel;
    }

    public static IClientChannel ChannelMatchingTargetUri(string uri)
    {
      return ChannelMatchingTargetUri(new Uri(uri));
    }

    protected static Uri BuildTargetUri(string protocol, string host, int port, string message)
    {
      if (message.StartsWith("/", StringComparison.Ordinal))
        message = message.TrimStart('/');
      return new Uri(String.Format("{0}://{1}:{2}/{3}", protocol, host, port, message));
    }
    #endregion

    #region Execute Request
    virtual protected void CheckChannelStatus()
    {
      if (fIsBusy)
        throw new BranoMex.SDK.Exceptions.ChannelBusyException("Channel is busy");
    }
    virtual protected void BeforeDispatch(IMessage message) { }

    [CLSCompliant(false)]
    public IClientAsyncResult AsyncDispatch(IMessage message, AsyncCallback callback, object userData)
    {
      ClientChannel channel;
      bool disposeChannel;
      // Channels that declare themselves multi-thread aware are used as is; others are cloned so
      // the background call has its own busy flag and state, and the clone is disposed when the
      // work item ends.
      if (this is IMultiThreadAwareChannel)
      {
        channel = this;
        disposeChannel = false;
      }
      else
      {
        channel = (ClientChannel)this.Clone();
        disposeChannel = true;
      }
      // BeforeDispatch runs here on the calling thread and again inside Dispatch on the worker
      // thread, so an override is invoked twice per async call.
      channel.BeforeDispatch(message);
      return channel.BeginDispatch(message, callback, disposeChannel, userData);
    }

    virtual protected IClientAsyncResult BeginDispatch(IMessage message, AsyncCallback callback, bool disposeChannel, object userData)
    {
      ThreadDispatcher dispatcher = new ThreadDispatcher(this, disposeChannel, message, callback, userData);
      System.Threading.ThreadPool.QueueUserWorkItem(dispatcher.Work);
      return dispatcher;
    }

    /// <summary>
    /// Dispatches on this instance itself, never a clone, and never disposes it.
    /// </summary>
    public IClientAsyncResult BeginDispatch(IMessage message, AsyncCallback callback, object userData)
    {
      return this.BeginDispatch(message, callback, false, userData);
    }

    /// <summary>
    /// Blocks until the work item ends and rethrows any exception it caught; the returned message
    /// is the object passed in, which IntDispatch received as its response argument.
    /// </summary>
    public IMessage EndDispatch(IAsyncResult ar)
    {
      return ((IClientAsyncResult)ar).Message;
    }

    /// Blocking dispatch (no thread gets created)
    public void Dispatch(IMessage message)
    {
      BeforeDispatch(message);
      // The client ID is assigned once, before the retry loop, so every resend carries the same
      // ID.
      if (message.ClientID == Guid.Empty)
        message.ClientID = Guid.NewGuid();
      // The request stream is built once and rewound before each resend, so it must be seekable.
      Stream request = message.GetStream();
      bool retry;
      do
      {
        retry = false;
        try
        {
          // The busy check sits inside the try, so a ChannelBusyException also reaches OnException
          // and can be retried.
          CheckChannelStatus();
          fIsBusy = true;
          try
          {
            IntDispatch(request, message);
          }
          finally
          {
            // Cleared in finally so a failed call does not leave the channel busy for good.
            fIsBusy = false;
          }
        }
        catch (BranoMex.SDK.Exceptions.SessionNotFoundException ex)
        {
          // Session errors reach only the login handler, since this clause comes before the
          // general one and its rethrow leaves the try.
          bool loginSuccessful; TriggerOnLoginNeeded(ex, out loginSuccessful);
          if (loginSuccessful)
          {
            request.Seek(0, SeekOrigin.Begin);
            retry = true;
          }
          else
            throw;
        }
        catch (Exception e)
        {
          bool handled;
          // There is no retry limit: the loop repeats as long as a handler keeps asking for it.
          TriggerOnException(e, out handled);
          if (!handled)
            throw;
          else
          {
            request.Seek(0, SeekOrigin.Begin);
            retry = true;
          }
        }
      }
      while (retry);
    }

    /// <summary>
    /// Receives the request stream positioned at its start and the same message object that was
    /// passed to Dispatch.
    /// </summary>
    protected abstract void IntDispatch(Stream request, IMessage response);
    #endregion

    #region Nested Thread Dispatcher
    /// <summary>
    /// Acts as both the pool work item and the IAsyncResult; fOwner turning null marks completion,
    /// and the wait handle is created only when a caller asks for it.
    /// </summary>
    private sealed class ThreadDispatcher : IClientAsyncResult
    {
      private readonly IMessage fMessage;
      private readonly AsyncCallback fCallback;
      private readonly object fData;
      private readonly bool fDisposeOwner;
      private ClientChannel fOwner;
      private Exception fError;
      [NonSerialized]
      private volatile ManualResetEvent fWaitHandle;

      public ThreadDispatcher(ClientChannel owner, bool disposeOwner, IMessage message, AsyncCallback callback, object userData)
      {
        this.fOwner = owner;
        this.fDisposeOwner = disposeOwner;
        this.fMessage = message;
        this.fCallback = callback;
        this.fData = userData;
      }

      public void Work(object data)
      {
        try
        {
          fOwner.Dispatch(fMessage);
        }
        catch (Exception x)
        {
          // Stored and rethrown from Message, so failures surface in EndDispatch instead of
          // escaping on the pool thread.
          fError = x;
        }

        // Completion and signaling happen under the same lock as handle creation, so any handle is
        // either set here or set when it is created.
        lock (this)
        {
          if (fDisposeOwner)
            fOwner.Dispose();
          fOwner = null;
          if (fWaitHandle != null)
            fWaitHandle.Set();
        }

        // Runs after completion is marked, so the callback can call EndDispatch without blocking.
        if (fCallback != null)
          fCallback(this);
      }

      public IMessage Message
      {
        get
        {
          // Waiting creates the handle if needed; it is then closed and dropped, so a later
          // AsyncWaitHandle call makes a new one that is set at once.
          if (!IsCompleted)
            AsyncWaitHandle.WaitOne();

          lock (this)
          {
            if (fWaitHandle != null)
            {
              fWaitHandle.Close();
              fWaitHandle = null;
            }
          }

          // throw fError rethrows the stored object, and its stack trace then starts here.
          if (fError != null)
            throw fError;

          return fMessage;
        }
      }

      public object AsyncState
      {
        get { return fData; }
      }

      public WaitHandle AsyncWaitHandle
      {
        get
        {
          if (fWaitHandle != null)
            return fWaitHandle;
          else
            lock (this)
            {
              if (fWaitHandle != null)
                return fWaitHandle;
              else
              {
                ManualResetEvent waitHandle = new ManualResetEvent(false);
                fWaitHandle = waitHandle;
                // Work only signals a handle that existed when it ran, so a handle made after
                // completion is set here.
                if (IsCompleted)
                  waitHandle.Set();
                return waitHandle;
              }
            }
        }
      }

      public bool CompletedSynchronously
      {
        // Always false because the work is always queued to the thread pool.
        get { return false; }
      }

      public bool IsCompleted
      {
        get { return fOwner == null; }
      }

      public void Dispose()
      {
        if (fWaitHandle != null)
        {
          fWaitHandle.Close();
          fWaitHandle = null;
        }
      }
    }
    #endregion
  }

  public class HttpHeaderDictionary : Dictionary<string, string>, IHttpHeader, ICloneable
  {
    /// <summary>
    /// Reading a missing name returns null instead of throwing KeyNotFoundException; the setter
    /// adds or replaces.
    /// </summary>
    string IHttpHeader.this[string name]
    {
      get { string value; TryGetValue(name, out value); return value; }
      set { this[name] = value; }
    }
    public object Clone()
    {
      // The copy uses the default comparer, so a case-insensitive comparer given to the source is
      // not carried over.
      HttpHeaderDictionary result = new HttpHeaderDictionary();
      if (this.Keys != null)
        foreach (var k in this.Keys)
          result[k] = this[k];
      return result;
    }
    public HttpHeaderDictionary(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base (info, context) { }
    public HttpHeaderDictionary(IDictionary<string, string> dictionary, IEqualityComparer<string> comparer) : base(dictionary, comparer) { }
    public HttpHeaderDictionary(IDictionary<string, string> dictionary) : base(dictionary) { }
    public HttpHeaderDictionary(int capacity, IEqualityComparer<string> comparer) : base(capacity, comparer) { }
    public HttpHeaderDictionary(IEqualityComparer<string> comparer) : base(comparer) { }
    public HttpHeaderDictionary(int capacity) : base(capacity) { }
    public HttpHeaderDictionary() { }
  }
}
