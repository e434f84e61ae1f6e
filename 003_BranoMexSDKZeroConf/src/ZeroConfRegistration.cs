/*
 * Advertises the application's services over DNS-SD while a server channel is open. Assigning
 * ServerChannel builds a TXT record describing the channel and subscribes to the channel's open
 * and close events. It also registers at once if the channel is already active. On open, every
 * exported type in the user assemblies that carries ZeroConfServiceTypeAttribute is registered
 * through the ZeroConfRegistrationEngine with the channel's port, and on close the engine stops
 * all registrations. Engine callbacks set IsRegistrationFailed and raise RegistrationFailed or
 * RegistrationSucceeded.
 */
using BranoMex.SDK.Helpers;
using BranoMex.SDK.Server;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
namespace BranoMex.SDK.ZeroConf {
  public class ZeroConfRegistration : Component, IDisposable {
    private readonly ZeroConfRegistrationEngine _engine;
    private byte[] _txtRecord;
    private string _domain;
    private string _serverName;
    private IServerChannel _serverChannel;
    private bool _failed;
    private EventHandler<ZeroConfRegistrationErrorEventArgs> _registrationFailed;
    private EventHandler _registrationSucceeded;
    public ZeroConfRegistration() {
      this._engine = new ZeroConfRegistrationEngine(new ZeroConfErrorDelegate(this.OnRegistrationFailed), new ZeroConfSuccessDelegate(this.OnRegistrationSucceeded));
      this._domain = "local.";
      this._failed = false;
    }
    /// <summary>
    /// Makes one registration per attributed type. Each uses the same domain, server name, port and
    /// TXT record; only the service type taken from the attribute differs. When the channel is not
    /// an IZeroConfServerChannel, the port is 0.
    /// </summary>
    private void RegisterServices(Assembly assembly, IZeroConfServerChannel serverChannel) {
      IEnumerable<Type> exportedTypes = ReflectionHelpers.GetExportedTypes(assembly);
      if (exportedTypes == null)
        return;
      foreach (Type exportedType in exportedTypes) {
        if (TypeHelpers.IsAttributeDefined(exportedType, typeof (ZeroConfServiceTypeAttribute), false)) {
          ZeroConfServiceTypeAttribute customAttribute = TypeHelpers.GetCustomAttribute<ZeroConfServiceTypeAttribute>(exportedType);
          int port = serverChannel == null ? 0 : serverChannel.Port;
          this._engine.RegisterService(this.Domain, customAttribute.Type, this._serverName, port, this._txtRecord);
        }
      }
    }
    /// <summary>
    /// The true argument is passed as-is to ReflectionHelpers.GetUserAssemblies. A null result
    /// registers nothing.
    /// </summary>
    private void RegisterAllServices(IZeroConfServerChannel serverChannel) {
      ICollection<Assembly> userAssemblies = ReflectionHelpers.GetUserAssemblies(true);
      if (userAssemblies == null)
        return;
      foreach (Assembly userAssembly in userAssemblies)
        this.RegisterServices(userAssembly, serverChannel);
    }
    [DefaultValue("")]
    public string Domain {
      get {
        return this._domain;
      }
      // Null becomes empty, and a non-empty name gets a trailing dot, so "local" and "local." both
      // store "local.". An empty string stays empty.
      set {
        if (value == null)
          value = "";
        if (value != "" && !value.EndsWith("."))
          value += ".";
        this._domain = value;
      }
    }
    [DefaultValue(null)]
    [Browsable(false)]
    public string ServerName {
      get {
        return this._serverName;
      }
      set {
        this._serverName = value;
      }
    }
    public IServerChannel ServerChannel {
      get {
        return this._serverChannel;
      }
      // Swapping channels first unsubscribes from the old one and stops its registrations, then
      // rebuilds the TXT record. If the new channel is already open, it registers before
      // subscribing, so a channel that opened earlier is still advertised. Assigning null only
      // tears down.
      set {
        if (value == this._serverChannel)
          return;
        if (this._serverChannel != null) {
          this._serverChannel.AfterOpen -= new EventHandler(this.AfterServerChannelOpen);
          this._serverChannel.BeforeClose -= new EventHandler(this.BeforeServerChannelClose);
          this.BeforeServerChannelClose(this._serverChannel, EventArgs.Empty);
        }
        this._serverChannel = value;
        // Must come before the registration below, because RegisterServices publishes whatever is
        // in _txtRecord.
        this.BuildServerChannelTxtRecord(this._serverChannel as IZeroConfServerChannel);
        if (this._serverChannel != null) {
          if (this._serverChannel.Active)
            this.AfterServerChannelOpen(this._serverChannel, EventArgs.Empty);
          this._serverChannel.AfterOpen += new EventHandler(this.AfterServerChannelOpen);
          this._serverChannel.BeforeClose += new EventHandler(this.BeforeServerChannelClose);
        }
      }
    }
    [DefaultValue(false)]
    public bool IsRegistrationFailed {
      get {
        return this._failed;
      }
      private set {
        this._failed = value;
      }
    }
    /// <summary>
    /// Uses the field rather than sender, so registration always targets the channel currently
    /// assigned.
    /// </summary>
    private void AfterServerChannelOpen(object sender, EventArgs e) {
      this.RegisterAllServices(this._serverChannel as IZeroConfServerChannel);
    }
    /// <summary>
    /// Stops every registration the engine holds, not only those made for the closing channel.
    /// </summary>
    private void BeforeServerChannelClose(object sender, EventArgs e) {
      this._engine.Stop();
    }
    /// <summary>
    /// Builds the key/value pairs published with each registration: txtvers, SDK edition and
    /// version, runtime, platform, OS, channel type and TLS state. Messages are joined with ", ",
    /// so "A" and "B" give "A, B". Custom parameters are applied last, so a custom key such as tls
    /// overwrites the built-in value.
    /// </summary>
    private void BuildServerChannelTxtRecord(IZeroConfServerChannel serverChannel) {
      if (serverChannel == null) {
        this._txtRecord = null;
      } else {
        Dictionary<string, string> dictionary = new Dictionary<string, string>(16);
        dictionary["txtvers"] = "1";
        dictionary["rosdk-edition"] = ".NET";
        dictionary["rosdk-version"] = typeof (ZeroConfRegistration).Assembly.GetName().Version.ToString();
        dictionary["runtime-version"] = Environment.Version.ToString();
        dictionary["platform"] = Environment.OSVersion.Platform.ToString();
        dictionary["os"] = Environment.OSVersion.VersionString;
        dictionary["channel"] = serverChannel.ChannelType;
        dictionary["tls"] = !serverChannel.IsTlsEnabled ? "off" : "on";
        if (serverChannel.Messages != null) {
          string messages = "";
          foreach (string message in serverChannel.Messages) {
            if (messages.Length > 0)
              messages += ", ";
            messages += message;
          }
          dictionary["messages"] = messages;
        }
        if (serverChannel.CustomParameters != null) {
          foreach (KeyValuePair<string, string> customParameter in serverChannel.CustomParameters)
            dictionary[customParameter.Key] = customParameter.Value;
        }
        this._txtRecord = NetService.DataFromTxtRecordDictionary(dictionary);
      }
    }
    /// <summary>
    /// Detaching from the channel stops its registrations before the component's own Dispose runs.
    /// </summary>
    void IDisposable.Dispose() {
      this.ServerChannel = null;
      this.Dispose();
    }
    public event EventHandler<ZeroConfRegistrationErrorEventArgs> RegistrationFailed {
      add {
        this._registrationFailed = Delegate.Combine(this._registrationFailed, value) as EventHandler<ZeroConfRegistrationErrorEventArgs>;
      }
      remove {
        this._registrationFailed = Delegate.Remove(this._registrationFailed, value) as EventHandler<ZeroConfRegistrationErrorEventArgs>;
      }
    }
    public event EventHandler RegistrationSucceeded {
      add {
        this._registrationSucceeded = Delegate.Combine(this._registrationSucceeded, value) as EventHandler;
      }
      remove {
        this._registrationSucceeded = Delegate.Remove(this._registrationSucceeded, value) as EventHandler;
      }
    }
    /// <summary>
    /// The flag is set before handlers run, so a handler reading IsRegistrationFailed sees true.
    /// </summary>
    private void OnRegistrationFailed(Exception ex) {
      this._failed = true;
      EventHandler<ZeroConfRegistrationErrorEventArgs> registrationFailed = this._registrationFailed;
      if (registrationFailed == null)
        return;
      registrationFailed(this, new ZeroConfRegistrationErrorEventArgs(ex));
    }
    /// <summary>
    /// A later success clears a flag set by an earlier failure. With several services, each reply
    /// overwrites the flag, so it reflects the most recent reply.
    /// </summary>
    private void OnRegistrationSucceeded() {
      this._failed = false;
      EventHandler registrationSucceeded = this._registrationSucceeded;
      if (registrationSucceeded == null)
        return;
      registrationSucceeded(this, new EventArgs());
    }
  }
}
