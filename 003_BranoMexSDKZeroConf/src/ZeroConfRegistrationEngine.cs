/*
 * Publishes DNS-SD service registrations and keeps each published RegisterNetService in a list, so
 * all of them can be withdrawn together. Each registration reply is reported to the success or
 * failure delegate given at construction. Missing-library, DNS service and socket exceptions
 * thrown while publishing go to the failure delegate instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
namespace BranoMex.SDK.ZeroConf {
  internal class ZeroConfRegistrationEngine {
    private readonly ZeroConfSuccessDelegate fZeroConfSuccessDelegate;
    private readonly ZeroConfErrorDelegate fZeroConfErrorDelegate;
    private List<NetService> fRegisteredServices;
    public ZeroConfRegistrationEngine(ZeroConfErrorDelegate errorCallback, ZeroConfSuccessDelegate successCallback) {
      this.fZeroConfSuccessDelegate = successCallback;
      this.fZeroConfErrorDelegate = errorCallback;
    }
    /// <summary>
    /// Other exception types are not caught here and reach the caller.
    /// </summary>
    public void RegisterService(string domain, string serviceType, string serviceName, int port, byte[] txtRecord) {
      try {
        this.InternalRegisterService(domain, serviceType, serviceName, port, txtRecord);
      }
      catch (DllNotFoundException ex) {
        this.RegistrationFailed(ex);
      }
      catch (DNSServiceException ex) {
        this.RegistrationFailed(ex);
      }
      catch (SocketException ex) {
        this.RegistrationFailed(ex);
      }
    }
    /// <summary>
    /// Exceptions raised while stopping services are discarded.
    /// </summary>
    public void Stop() {
      try {
        this.InternalStop();
      }
      catch (Exception) {
      }
    }
    private void RegistrationSucceeded() {
      this.fZeroConfSuccessDelegate();
    }
    private void RegistrationFailed(Exception exception) {
      this.fZeroConfErrorDelegate(exception);
    }
    /// <summary>
    /// The service is added to the list only after Publish returns. If Publish throws, the service
    /// is not kept and Stop will not touch it.
    /// </summary>
    private void InternalRegisterService(string domain, string serviceType, string serviceName, int port, byte[] txtRecord) {
      if (null == this.fRegisteredServices)
        this.fRegisteredServices = new List<NetService>();
      RegisterNetService registerNetService = new RegisterNetService(domain, serviceType, serviceName, port);
      registerNetService.TXTRecordData = txtRecord;
      registerNetService.RegisterReply += new NetServiceReplyDelegate(this.RegisterServiceReply);
      registerNetService.Publish();
      this.fRegisteredServices.Add(registerNetService);
    }
    /// <summary>
    /// Any code other than NoError is reported as a generic failure; the specific error code is not
    /// passed on.
    /// </summary>
    private void RegisterServiceReply(NetService service, DNSServiceErrorType error) {
      if (error != DNSServiceErrorType.kDNSServiceErr_NoError)
        this.RegistrationFailed(new DNSServiceException("Service registration failed"));
      else
        this.RegistrationSucceeded();
    }
    /// <summary>
    /// Stops each published service and drops the list. The next registration creates a new list.
    /// </summary>
    private void InternalStop() {
      if (this.fRegisteredServices == null)
        return;
      if (this.fRegisteredServices != null) {
        foreach (NetService service in this.fRegisteredServices)
          service.Stop();
      }
      this.fRegisteredServices.Clear();
      this.fRegisteredServices = null;
    }
  }
}
