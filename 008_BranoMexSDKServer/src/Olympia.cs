/*
 * Static factories build client-side proxies for two remote interfaces. Each overload takes either
 * an existing message and client channel, a remote service, a Uri or a URL string, and passes it
 * unchanged to a proxy constructor. Olympia_Proxy reuses OlympiaSessionManager_Proxy's
 * constructors and only overrides the interface name it reports. Callers get back the interface
 * type rather than the concrete proxy.
 */
using System;
using System.Dynamic;
using System.Web;
using BranoMex.SDK.Server;
namespace BranoMex.SDK.Server {
  public class CoOlympiaSessionManager{
    /// <summary>
    /// Each overload here produces the session-manager proxy typed as IOlympiaSessionManager, using
    /// the same four kinds of input as CoOlympia.
    /// </summary>
    public static IOlympiaSessionManager Create(BranoMex.SDK.IMessage message, BranoMex.SDK.IClientChannel clientChannel) {
      return new OlympiaSessionManager_Proxy(message, clientChannel) as IOlympiaSessionManager;
    }
    public static IOlympiaSessionManager Create(BranoMex.SDK.IRemoteService remoteService) {
      return new OlympiaSessionManager_Proxy(remoteService) as IOlympiaSessionManager;
    }
    public static IOlympiaSessionManager Create(Uri uri) {
      return new OlympiaSessionManager_Proxy(uri) as IOlympiaSessionManager;
    }
    public static IOlympiaSessionManager Create(string url) {
      return new OlympiaSessionManager_Proxy(url) as IOlympiaSessionManager;
    }
  }

  /// <summary>
  /// Every constructor forwards its arguments unchanged to the matching base constructor and adds
  /// no state of its own.
  /// </summary>
  public class Olympia_Proxy : OlympiaSessionManager_Proxy, IOlympia {
    public Olympia_Proxy(BranoMex.SDK.IMessage message, BranoMex.SDK.IClientChannel clientChannel) : base(message, clientChannel) {
    }
    public Olympia_Proxy(BranoMex.SDK.IMessage message, BranoMex.SDK.IClientChannel clientChannel, string interfaceName) : base(message, clientChannel, interfaceName) {
    }
    public Olympia_Proxy(BranoMex.SDK.IRemoteService remoteService) : base(remoteService) {
    }
    public Olympia_Proxy(BranoMex.SDK.IRemoteService remoteService, string interfaceName) : base(remoteService, interfaceName) {
    }
    public Olympia_Proxy(Uri uri) : base(uri) {
    }
    public Olympia_Proxy(string url) : base(url) {
    }
    /// <summary>
    /// The property reports the fixed string Olympia whichever constructor ran, including those
    /// given an interfaceName argument.
    /// </summary>
    public override string InterfaceName { get { return "Olympia"; } }
  }
  
  public class CoOlympia{
    public static IOlympia Create(BranoMex.SDK.IMessage message, BranoMex.SDK.IClientChannel clientChannel) {
      // Olympia_Proxy implements IOlympia, so this as cast never yields null.
      return new Olympia_Proxy(message, clientChannel) as IOlympia;
    }
    public static IOlympia Create(BranoMex.SDK.IRemoteService remoteService) {
      return new Olympia_Proxy(remoteService) as IOlympia;
    }
    public static IOlympia Create(Uri uri) {
      return new Olympia_Proxy(uri) as IOlympia;
    }
    public static IOlympia Create(string url) {
      return new Olympia_Proxy(url) as IOlympia;
    }
  }
}
