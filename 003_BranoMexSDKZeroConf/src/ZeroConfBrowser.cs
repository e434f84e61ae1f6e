/*
 * Exposes DNS service discovery as a designer component. Setting Active starts or stops a
 * ZeroConfBrowseEngine for the configured Domain and Type, and the engine's callbacks update the
 * Results list and raise ServiceAdded, ServiceRemoved or Error. When SynchronizeObject is set and
 * reports InvokeRequired, list updates and events are marshalled onto its thread; otherwise they
 * run on the calling thread. Changes to Results are made under SyncRoot. ISupportInitialize defers
 * starting until EndInit, so all properties set by the designer are applied first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
namespace BranoMex.SDK.ZeroConf {
  public class ZeroConfBrowser : Component, ISupportInitialize {
    private ZeroConfBrowseEngine fBrowseEngine;
    /// <summary>
    /// Browsing this type asks DNS-SD for the service types advertised in the domain, not for
    /// instances of one service. It is also the default Type.
    /// </summary>
    public const string AllLocalServices = "_services._dns-sd._udp.";
    private readonly object fSyncRoot = new object();
    private ISynchronizeInvoke _synchronizeObject;
    private string _type;
    private string _domain;
    private bool fActive;
    private bool fLoading;
    private EventHandler<ZeroConfBrowseErrorEventArgs> _error;
    private EventHandler<ZeroConfBrowseResultEventArgs> _serviceAdded;
    private EventHandler<ZeroConfBrowseResultEventArgs> _serviceRemoved;
    private readonly List<ZeroConfService> fResults = new List<ZeroConfService>();
    public ZeroConfBrowser() {
      _domain = "local.";
      _type = ZeroConfBrowser.AllLocalServices;
    }
    [Browsable(false)]
    public object SyncRoot {
      get {
        return this.fSyncRoot;
      }
    }
    [Category("Settings")]
    public ISynchronizeInvoke SynchronizeObject {
      get {
        return _synchronizeObject;
      }
      set {
        _synchronizeObject = value;
      }
    }
    /// <summary>
    /// Read only when browsing starts, so changing it while Active is true has no effect until the
    /// next start.
    /// </summary>
    [Category("Settings")]
    [DefaultValue("_services._dns-sd._udp.")]
    public string Type {
      get {
        return _type;
      }
      set {
        _type = value;
      }
    }
    [DefaultValue("local.")]
    [Category("Settings")]
    public string Domain {
      get {
        return _domain;
      }
      set {
        _domain = value;
      }
    }
    /// <summary>
    /// Setting the current value again does nothing. During loading (between BeginInit and EndInit)
    /// or in design mode only the flag changes. Otherwise, changing to true starts browsing and
    /// changing to false stops it.
    /// </summary>
    [Category("Settings")]
    public bool Active {
      get {
        return this.fActive;
      }
      set {
        if (this.fActive == value)
          return;
        if (this.fLoading)
          this.fActive = value;
        else {
          this.fActive = value;
          if (this.DesignMode)
            return;
          if (value)
            this.Start();
          else
            this.Stop();
        }
      }
    }
    /// <summary>
    /// Handlers are kept in explicit delegate fields, so the raising methods can copy them into a
    /// local before the null check and the call.
    /// </summary>
    public event EventHandler<ZeroConfBrowseErrorEventArgs> Error {
      add {
        this._error = Delegate.Combine(this._error, value) as EventHandler<ZeroConfBrowseErrorEventArgs>;
      }
      remove {
        this._error = Delegate.Remove(this._error, value) as EventHandler<ZeroConfBrowseErrorEventArgs>;
      }
    }
    public event EventHandler<ZeroConfBrowseResultEventArgs> ServiceAdded {
      add {
        this._serviceAdded = Delegate.Combine(this._serviceAdded, value) as EventHandler<ZeroConfBrowseResultEventArgs>;
      }
      remove {
        this._serviceAdded = Delegate.Remove(this._serviceAdded, value) as EventHandler<ZeroConfBrowseResultEventArgs>;
      }
    }
    public event EventHandler<ZeroConfBrowseResultEventArgs> ServiceRemoved {
      add {
        this._serviceRemoved = Delegate.Combine(this._serviceRemoved, value) as EventHandler<ZeroConfBrowseResultEventArgs>;
      }
      remove {
        this._serviceRemoved = Delegate.Remove(this._serviceRemoved, value) as EventHandler<ZeroConfBrowseResultEventArgs>;
      }
    }
    /// <summary>
    /// Returns the live list, not a copy. Callbacks add and remove entries under SyncRoot, so lock
    /// it while enumerating.
    /// </summary>
    [Browsable(false)]
    public IList<ZeroConfService> Results {
      get {
        return this.fResults;
      }
    }
    void ISupportInitialize.BeginInit() {
      this.fLoading = true;
    }
    /// <summary>
    /// If Active was set to true during loading, the flag is cleared and then set again. The setter
    /// then sees a change and, with loading now off, actually starts browsing.
    /// </summary>
    void ISupportInitialize.EndInit() {
      this.fLoading = false;
      if (!this.fActive)
        return;
      this.fActive = false;
      this.Active = true;
    }
    /// <summary>
    /// The engine is created on first use and reused afterwards. Its Start replaces any browse
    /// already running.
    /// </summary>
    private void Start() {
      if (this.fBrowseEngine == null)
        this.fBrowseEngine = new ZeroConfBrowseEngine(new ZeroConfErrorDelegate(this.OnError));
      this.fBrowseEngine.Start(this._domain, this._type, new NetServiceBrowseDelegate(this.InternalBrowseResult), new NetServiceReplyDelegate(this.InternalBrowseError));
    }
    /// <summary>
    /// Dropping the engine reference means the next Start builds a new engine.
    /// </summary>
    public void Stop() {
      if (this.fBrowseEngine == null)
        return;
      this.fBrowseEngine.Stop();
      this.fBrowseEngine = null;
    }
    /// <summary>
    /// Wraps the browse error code in a DNSServiceException labelled Browse and raises it through
    /// Error, on the sync object's thread when that is required.
    /// </summary>
    private void InternalBrowseError(NetService service, DNSServiceErrorType error) {
      EventHandler<ZeroConfBrowseErrorEventArgs> errorHandler = this._error;
      if (errorHandler == null)
        return;
      if (this._synchronizeObject != null && this._synchronizeObject.InvokeRequired) {
        this._synchronizeObject.Invoke(new SyncAction(() => errorHandler(this, new ZeroConfBrowseErrorEventArgs(new DNSServiceException("Browse", error)))), null);
      } else {
        errorHandler(this, new ZeroConfBrowseErrorEventArgs(new DNSServiceException("Browse", error)));
      }
    }
    /// <summary>
    /// A service is identified by name, domain and type together. An add for a service already
    /// listed, or a remove for one not listed, is ignored. For example, two add callbacks with the
    /// same name, type and domain give one entry and one ServiceAdded.
    /// </summary>
    private void InternalBrowseResult(NetService service, bool add, string name, string type, string domain) {
      object obj = this.fSyncRoot;
      bool lockTaken = false;
      ZeroConfService browseResult;
      try {
        if (obj != null)
          Monitor.Enter(obj, ref lockTaken);
        browseResult = this.fResults.Find(arg => arg.Name == name && arg.Domain == domain && arg.Type == type);
      }
      finally {
        if (lockTaken)
          Monitor.Exit(obj);
      }
      if (add) {
        if (browseResult != null)
          return;
        // The new record holds only domain, name and type. ZeroConfResolveEngine can fill in host,
        // port and addresses later.
        browseResult = new ZeroConfService(domain, name, type);
        EventHandler<ZeroConfBrowseResultEventArgs> serviceAdded = this._serviceAdded;
        if (this._synchronizeObject != null && this._synchronizeObject.InvokeRequired) {
          // ISynchronizeInvoke.Invoke waits until the target thread has added the entry and run
          // the handler. Updates and events therefore happen in the same order as the callbacks.
          this._synchronizeObject.Invoke(new SyncAction(() => {
            lock (this.fSyncRoot)
              this.fResults.Add(browseResult);
            if (serviceAdded != null)
              serviceAdded(this, new ZeroConfBrowseResultEventArgs(browseResult));
          }), null);
        } else {
          object syncRoot = this.fSyncRoot;
          bool lockTaken2 = false;
          try {
            if (syncRoot != null)
              Monitor.Enter(syncRoot, ref lockTaken2);
            this.fResults.Add(browseResult);
          }
          finally {
            if (lockTaken2)
              Monitor.Exit(syncRoot);
          }
          // The handler runs after the lock is released.
          if (serviceAdded == null)
            return;
          serviceAdded(this, new ZeroConfBrowseResultEventArgs(browseResult));
        }
      } else {
        if (browseResult == null)
          return;
        EventHandler<ZeroConfBrowseResultEventArgs> serviceRemoved = this._serviceRemoved;
        if (this._synchronizeObject != null && this._synchronizeObject.InvokeRequired) {
          this._synchronizeObject.Invoke(new SyncAction(() => {
            lock (this.fSyncRoot)
              this.fResults.Remove(browseResult);
            if (serviceRemoved != null)
              serviceRemoved(this, new ZeroConfBrowseResultEventArgs(browseResult));
          }), null);
        } else {
          object syncRoot = this.fSyncRoot;
          bool lockTaken2 = false;
          try {
            if (syncRoot != null)
              Monitor.Enter(syncRoot, ref lockTaken2);
            this.fResults.Remove(browseResult);
          }
          finally {
            if (lockTaken2)
              Monitor.Exit(syncRoot);
          }
          if (serviceRemoved == null)
            return;
          serviceRemoved(this, new ZeroConfBrowseResultEventArgs(browseResult));
        }
      }
    }
    /// <summary>
    /// Receives exceptions from the engine's Start. Only the message text is kept, prefixed with
    /// "Start error" and a line break, inside a new DNSServiceException.
    /// </summary>
    protected virtual void OnError(Exception error) {
      EventHandler<ZeroConfBrowseErrorEventArgs> errorHandler = this._error;
      if (errorHandler == null)
        return;
      if (this._synchronizeObject != null && this._synchronizeObject.InvokeRequired) {
        this._synchronizeObject.Invoke(new SyncAction(() => errorHandler(this, new ZeroConfBrowseErrorEventArgs(new DNSServiceException("Start error: \r\n" + error.Message)))), null);
      } else {
        errorHandler(this, new ZeroConfBrowseErrorEventArgs(new DNSServiceException("Start error: \r\n" + error.Message)));
      }
    }
    /// <summary>
    /// Stop ends any running browse, which disposes the underlying browse service, before the base
    /// component cleanup runs.
    /// </summary>
    protected override void Dispose(bool disposing) {
      if (disposing) {
        this.Stop();
        if (this.fBrowseEngine != null)
          this.fBrowseEngine.Dispose();
      }
      base.Dispose(disposing);
    }
    private delegate void SyncAction();
  }
}
