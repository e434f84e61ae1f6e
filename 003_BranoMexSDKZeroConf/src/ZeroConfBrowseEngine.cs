/*
 * Wraps one BrowseNetService at a time for the browser component. StartBrowse tears down any
 * browse already running, attaches the caller's result and error delegates to the new service's
 * events, and starts it. StopBrowse detaches those same delegates and disposes the service. Start
 * passes DNS service, missing-library and socket exceptions to the error delegate given at
 * construction, while Stop discards any exception.
 */
using System;
using System.Net.Sockets;
namespace BranoMex.SDK.ZeroConf {
  internal class ZeroConfBrowseEngine : IDisposable {
    private readonly ZeroConfErrorDelegate fZeroConfErrorDelegate;
    private BrowseNetService fBrowseService;
    private NetServiceBrowseDelegate fBrowseResultCallback;
    private NetServiceReplyDelegate fBrowseErrorCallback;
    public ZeroConfBrowseEngine(ZeroConfErrorDelegate errorCallback) {
      this.fZeroConfErrorDelegate = errorCallback;
    }
    public void Start(string domain, string type, NetServiceBrowseDelegate browseResultCallback, NetServiceReplyDelegate browseErrorCallback) {
      try {
        this.StartBrowse(domain, type, browseResultCallback, browseErrorCallback);
      }
      catch (DNSServiceException ex) {
        this.fZeroConfErrorDelegate(ex);
      }
      catch (DllNotFoundException ex) {
        this.fZeroConfErrorDelegate(ex);
      }
      catch (SocketException ex) {
        this.fZeroConfErrorDelegate(ex);
      }
    }
    public void Stop() {
      try {
        this.StopBrowse();
      }
      catch (Exception) {
      }
    }
    /// <summary>
    /// The delegates are kept in fields so StopBrowse can unsubscribe exactly the instances that
    /// were added. Calling this again while a browse is running replaces the previous service.
    /// </summary>
    public void StartBrowse(string domain, string type, NetServiceBrowseDelegate browseResultCallback, NetServiceReplyDelegate browseErrorCallback) {
      if (this.fBrowseService != null)
        this.StopBrowse();
      this.fBrowseErrorCallback = browseErrorCallback;
      this.fBrowseResultCallback = browseResultCallback;
      this.fBrowseService = new BrowseNetService(domain, type);
      this.fBrowseService.BrowseError += this.fBrowseErrorCallback;
      this.fBrowseService.BrowseResult += this.fBrowseResultCallback;
      this.fBrowseService.Start();
    }
    /// <summary>
    /// Returns at once when nothing is running, so calling it more than once does nothing.
    /// </summary>
    public void StopBrowse() {
      if (this.fBrowseService == null)
        return;
      this.fBrowseService.BrowseError -= this.fBrowseErrorCallback;
      this.fBrowseService.BrowseResult -= this.fBrowseResultCallback;
      this.fBrowseService.Dispose();
      this.fBrowseService = null;
    }
    public void Dispose() {
      this.StopBrowse();
      GC.SuppressFinalize(this);
    }
  }
}
