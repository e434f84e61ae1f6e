/*
 * Resolves one discovered ZeroConfService to its full name, host, port, addresses and TXT record,
 * using a blocking call bounded by a timeout. The results are written back onto that same service
 * object. TryResolve reports the outcome as a bool, turning missing-library, DNS service and
 * socket exceptions into false. The service's Resolved flag is true only after a lookup that
 * returned NoError.
 */
using System;
using System.Net;
using System.Net.Sockets;
namespace BranoMex.SDK.ZeroConf {
  internal class ZeroConfResolveEngine {
    private readonly ZeroConfService fService;
    public ZeroConfResolveEngine(ZeroConfService service) {
      this.fService = service;
    }
    public bool TryResolve(TimeSpan timeout) {
      return this.InternalTryResolve(timeout);
    }
    public void Resolve(TimeSpan timeout) {
      this.InternalResolve(timeout);
    }
    private bool InternalTryResolve(TimeSpan timeout) {
      bool resolved;
      try {
        resolved = DNSServiceErrorType.kDNSServiceErr_NoError == this.BonjourServiceResolve(timeout);
      }
      catch (DllNotFoundException) {
        resolved = false;
      }
      catch (DNSServiceException) {
        resolved = false;
      }
      catch (SocketException) {
        resolved = false;
      }
      return resolved;
    }
    private void InternalResolve(TimeSpan timeout) {
      try {
        DNSServiceErrorType errorType = this.BonjourServiceResolve(timeout);
        if (DNSServiceErrorType.kDNSServiceErr_NoError != errorType)
          throw new DNSServiceException("Resolve", errorType);
      }
      catch (DllNotFoundException) {
      }
      catch (DNSServiceException) {
      }
      catch (SocketException) {
      }
    }
    /// <summary>
    /// Resolved is cleared before the lookup. A failed or timed-out attempt therefore leaves it
    /// false even after an earlier success, while the other fields keep their earlier values.
    /// </summary>
    private DNSServiceErrorType BonjourServiceResolve(TimeSpan timeout) {
      ResolveNetService resolveNetService = new ResolveNetService(this.fService.Domain, this.fService.Type, this.fService.Name);
      this.fService.Resolved = false;
      string hostTarget;
      byte[] txtRecordData;
      int port;
      string fullNetServiceName;
      IPAddress[] addresses;
      DNSServiceErrorType error = resolveNetService.BlockResolve(timeout, out fullNetServiceName, out hostTarget, out port, out txtRecordData, out addresses);
      if (error == DNSServiceErrorType.kDNSServiceErr_NoError) {
        this.fService.FullDomainName = fullNetServiceName;
        this.fService.HostTarget = hostTarget;
        this.fService.Port = port;
        // TxtRecordStr is reset to null, and TxtRecord receives the dictionary parsed from the raw
        // TXT data.
        this.fService.TxtRecordStr = null;
        this.fService.TxtRecord = NetService.DictionaryFromTxtRecordData(txtRecordData);
        this.fService.Addresses = addresses;
        // Set last, after every other field has been filled.
        this.fService.Resolved = true;
      }
      return error;
    }
  }
}
