using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Collections;
using System.Drawing;
using System.Drawing.Design;
using BranoMex.SDK;
using BranoMex.SDK.Rodl;
using BranoMex.SDK.Exceptions;
using BranoMex.SDK.Json;

namespace BranoMex.SDK {
  [ToolboxBitmap(typeof(DynamicRequest), "Glyphs.DynamicRequest.bmp")]
  public class DynamicRequest : Component {

    private string _methodName;
    private RemoteService _remoteService;
    private readonly DynamicRequestParameterCollection _parameters;

    /// <summary>
    /// Creates a new instance of the DynamicRequest class.
    ///</summary>
    ///
    public DynamicRequest() {
      _parameters = new DynamicRequestParameterCollection(this);
    }

    /// <summary>
    /// OBSOLTE! Creates a new instance of the DynamicRequest class.
    ///</summary>
    ///
    /// <param name="container">Ignored</param>
    ///
    public DynamicRequest(System.ComponentModel.IContainer container) : this() {
      // obsolete
    }

    /// <summary>
    /// Creates a new instance of the DynamicRequest class.
    ///</summary>
    ///
    /// <param name="methodName">Specifies the name of the operation to be called.</param>
    /// <param name="remoteService">Specifies which <link BranoMex.SDK.RemoteService, RemoteService> is to be used for this method call.</param>
    ///
    public DynamicRequest(string methodName, RemoteService remoteService) : this(methodName, remoteService, (DynamicRequestParameterCollection)null) { }

    
    /// <summary>
    /// Creates a new instance of the DynamicRequest class.
    ///</summary>
    ///
    /// <param name="methodName">Specifies the name of the operation to be called.</param>
    /// <param name="remoteService">Specifies which <link BranoMex.SDK.RemoteService, RemoteService> is to be used for this method call.</param>
    /// <param name="parameters">Specifies a collection of parameters for this request.</param>
    ///
    public DynamicRequest(string methodName, RemoteService remoteService, DynamicRequestParameterCollection parameters) {
      _methodName = methodName;
      _remoteService = remoteService;
      if (parameters != null) {
        _parameters = parameters;
        _parameters.Owner = this;
      }
      else {
        _parameters = new DynamicRequestParameterCollection(this);
      }
    }

    /// <summary>
    /// Creates a new instance of the DynamicRequest class.
    ///</summary>
    ///
    /// <param name="methodName">Specifies the name of the operation to be called.</param>
    /// <param name="remoteService">Specifies which <link BranoMex.SDK.RemoteService, RemoteService> is to be used for this method call.</param>
    /// <param name="parameters">Specifies a collection of parameters for this request.</param>
    ///
    public DynamicRequest(string methodName, RemoteService remoteService, IList<DynamicRequestParameter> parameters):
      this(methodName, remoteService, new DynamicRequestParameterCollection(null, parameters)) {}

    
    /// <summary>
    /// Creates a new instance of the DynamicRequest class.
    ///</summary>
    ///
    /// <param name="methodName">Specifies the name of the operation to be called.</param>
    /// <param name="remoteService">Specifies which <link BranoMex.SDK.RemoteService, RemoteService> is to be used for this method call.</param>
    /// <param name="parameters">Specifies a collection of parameters for this request.</param>
    ///
    public DynamicRequest(string methodName, RemoteService remoteService, DynamicRequestParameter[] parameters):
      this(methodName, remoteService, new DynamicRequestParameterCollection(null, parameters)) { }
    
    /// <summary>
    /// Specifies the name of the method to call.
    ///</summary>
    ///
    [Editor(@"BranoMex.SDK.Designtime.DynamicRequestMethodNameTypeEditor, BranoMex.SDK.DesignTime, Version=10.0.0.1623, Culture=neutral, PublicKeyToken=3df3cad1b7aa5098", typeof(UITypeEditor))]
    public string MethodName{
      get { return _methodName; }
      set { _methodName = value; }
    }

    /// <summary>
    /// Specifies which <link BranoMex.SDK.RemoteService, RemoteService> is to be used for this method call.
    ///</summary>
    ///
    public RemoteService RemoteService{
      get { return _remoteService; }
      set { _remoteService = value; }
    }

    /// <summary>
    /// Defines a collection of <link BranoMex.SDK.DynamicRequestParameter, DynamicRequestParameter> to be used for this method call.
    ///</summary>
    ///
    [EditorAttribute(@"BranoMex.DataAbstract.Common.Designtime.CollectionEditor, BranoMex.DataAbstract.DesignTime, Version=10.0.0.1623, Culture=neutral, PublicKeyToken=3df3cad1b7aa5098", typeof(UITypeEditor))]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public DynamicRequestParameterCollection Parameters {
      get { return _parameters; }
    }

    /// <summary>
    /// Provides quick access to the method's return value.
    ///</summary>
    ///
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public DynamicRequestParameter ResultParameter {
      get { return _parameters.ResultParameter; }
    }
    
    /// <summary>
    /// Validate runs first, so a missing service, channel, message, service name or method name
    /// fails with a DynamicRequestException before any message is cloned or written.
    /// </summary>
    private IMessage PrepareRequestMessage() {
      Validate();

      IMessage message;
      // With CloneMessage set, each request works on its own copy, so parallel calls never share a
      // message. Without it every request reuses and reinitializes the single shared message.
      if (_remoteService.CloneMessage) {
        // The client ID is assigned once on the shared message before cloning, so every clone
        // carries the same non-empty ID instead of an empty one.
        if (_remoteService.Message.ClientID == Guid.Empty) {
          _remoteService.Message.ClientID = Guid.NewGuid();
        }
        message = _remoteService.Message.Clone();
      }
      else {
        message = _remoteService.Message;
      }

      // Initialize
      message.InitializeRequestMessage(_remoteService.Channel, _remoteService.ServiceName, _methodName);

      // prepare request message
      DynamicRequestParameterCollection parameters = Parameters;
      if (parameters != null) {
        foreach (DynamicRequestParameter parameter in parameters) {
          // Only In and InOut parameters are sent. Out and Result values exist only in the reply,
          // so writing them would add fields the operation does not take.
          if (parameter.Direction == ParameterDirection.In || parameter.Direction == ParameterDirection.InOut) {
            // The order of writes follows the order of the collection, so parameters must be
            // listed in the order the operation declares them.
            WriteParameter(message, parameter);
          }
        }
      }

      message.FinalizeMessage();

      return message;
    }
    
    /// <summary>
    /// This runs after dispatch, on the same message object, which by then holds the response. Out,
    /// InOut and Result values are overwritten; In values keep what the caller set.
    /// </summary>
    private void ReadOutputParameterValues(IMessage message) {
      // load output
      DynamicRequestParameterCollection parameters = Parameters;
      if (parameters != null) {
        foreach (DynamicRequestParameter parameter in parameters) {
          if (parameter.Direction == ParameterDirection.Out || parameter.Direction == ParameterDirection.InOut || parameter.Direction == ParameterDirection.Result) {
            // This reads through ReadParameter, so an override of ReadParameter applies to
            // responses handled here.
            ReadParameter(message, parameter);
          }
        }
      }
    }

    /// <summary>
    /// Dispatches an asynchronous request to the service.
    /// </summary>
    ///
    public IAsyncResult BeginMakeRequest( AsyncCallback cb, object state ) {
      // Errors from Validate are thrown synchronously from BeginMakeRequest, not reported through
      // the callback.
      IMessage message = PrepareRequestMessage();
      return _remoteService.Channel.AsyncDispatch( message, cb, state );
    }
    
    /// <summary>
    /// Finishes an asynchronous request and captures the result.
    ///</summary>
    ///
    /// <param name="ar">Specifies the <link System.IAysncResult, IAsyncResult> object that is to be used.</param>
    ///
    public void EndMakeRequest( IAsyncResult ar ) {
      // The result must be the IClientAsyncResult returned by the channel for this request; any
      // other IAsyncResult fails the cast with InvalidCastException.
      IMessage message = ((IClientAsyncResult)ar).Message;
      ReadOutputParameterValues(message);

    }

    /// <summary>
    /// Executes a synchronous request to the server.
    ///</summary>
    ///
    protected virtual void InternalMakeRequest() {
      // The synchronous path is prepare, dispatch, then read outputs. Overrides should keep this
      // order, because outputs are read from the message that dispatch filled.
      IMessage message = PrepareRequestMessage();
      _remoteService.Channel.Dispatch(message);
      ReadOutputParameterValues(message);
    }

    /// <summary>
    /// Reads a Parameter from the message.
    ///</summary>
    ///
    protected virtual void ReadParameter( IMessage message, DynamicRequestParameter parameter ) {
      parameter.Value = message.Read( parameter.Name, parameter.DataType, parameter.StreamingFormat );
    }
    
    /// <summary>
    /// Writes a Parameter to the message.
    ///</summary>
    ///
    protected virtual void WriteParameter( IMessage message, DynamicRequestParameter parameter ) {
      message.Write( parameter.Name, parameter.Value, parameter.DataType, parameter.StreamingFormat );
    }
    

    /// <summary>
    /// Executes a synchronous request to the server.
    ///</summary>
    ///
    public void MakeRequest() {
      InternalMakeRequest();
    }

    /// <summary>
    /// Restore defaults
    ///</summary>
    ///
    protected virtual void SetupDefaultRequest() {}

    /// <summary>
    /// This only checks that values are present. It does not check that the method or its
    /// parameters exist on the server.
    /// </summary>
    protected virtual void Validate() {
      if (_remoteService == null || _remoteService.Channel == null || _remoteService.Message == null)
        throw new DynamicRequestException("Invalid remote service");
      if (String.IsNullOrEmpty(_remoteService.ServiceName))
        throw new DynamicRequestException("Unspecified service name");
      if (String.IsNullOrEmpty(_methodName))
        throw new DynamicRequestException("Unspecified method name");
    }

    /// <summary>
    /// Returns the parameter with the specified name
    ///</summary>
    ///
    /// <param name="parameterName">Specifies the Parameter's name</param>
    ///
    public DynamicRequestParameter ParameterByName(string parameterName) {
      return Parameters.ParameterByName(parameterName);
    }

    /// <summary>
    /// Updates the method's parameters from Rodl information
    ///</summary>
    ///
    public void UpdateParamsFromRodl() {
      if (null == _remoteService) {
        throw new DynamicRequestException("RemoteService is not assigned.");
      }
      if (null == _remoteService.Channel) {
        throw new DynamicRequestException("RemoteService.Channel is not assigned.");
      }
      // Only channels that implement IRodlAccess can supply the service description; any other
      // channel fails here.
      IRodlAccess ra = _remoteService.Channel as IRodlAccess;
      if (null == ra) {
        throw new DynamicRequestException("Channel does not Implement IRodlAccess.");
      }
      RodlLibrary rodl = ra.RetrieveRodl();
      if (null == rodl) {
        throw new DynamicRequestException("Could not retrieve RODL.");
      }
      RodlService service = rodl.Services.FindEntity(_remoteService.ServiceName) as RodlService;
      if (null == service) {
        throw new DynamicRequestException("Service {0} not found in RODL.", _remoteService.ServiceName);
      }
      // The method is looked up by name, ignoring case, first on the service's default interface
      // and then on the direct ancestor only. Deeper ancestors are not searched.
      RodlOperation rodlMethod = service.DefaultInterface.Items.FindEntity(_methodName) as RodlOperation;
      if (null == rodlMethod && !string.IsNullOrEmpty(service.AncestorName)) {
        rodlMethod = (service.AncestorEntity as RodlService).DefaultInterface.Items.FindEntity(_methodName) as RodlOperation;
      }
      if (null == rodlMethod) {
        throw new DynamicRequestException("Method {0} not found in Service {1}.", _methodName, _remoteService.ServiceName);
      }
      UpdateParamsFromRodlOperation(rodlMethod);

    }

    /// <summary>
    /// Updates the method's parameters from Rodl information
    ///</summary>
    ///
    public virtual void UpdateParamsFromRodlOperation(RodlOperation operation) {
      // The collection is cleared before the null check, so a null operation leaves the request
      // with no parameters. Any values already set are discarded.
      Parameters.Clear();
      if (null == operation)
        return;
      System.Collections.IEnumerator enumerator = operation.GetEnumerator();
      while (enumerator.MoveNext()) {
        RodlParameter rodlParam = (RodlParameter)enumerator.Current;
        // Parameters are rebuilt in the order the description lists them, and that order is the
        // order they are written to the message.
        Parameters.Add(rodlParam.Name, rodlParam.DataType, ConvertParamFlagsToParameterDirection(rodlParam.ParamFlag));
      }

    }

    /// <summary>
    /// Any flag outside the four known values is treated as In, so an unknown direction is sent
    /// rather than read back.
    /// </summary>
    private static ParameterDirection ConvertParamFlagsToParameterDirection(ParamFlags flags) {
      switch (flags) {
        case ParamFlags.pfIn: return ParameterDirection.In;
        case ParamFlags.pfOut: return ParameterDirection.Out;
        case ParamFlags.pfInOut: return ParameterDirection.InOut;
        case ParamFlags.pfResult: return ParameterDirection.Result;
        default: return ParameterDirection.In;
      }
    }

  }

  /// <summary>
  /// A collection of BranoMex.SDK.DynamicRequestParameter.
  /// </summary>
  ///
  public class DynamicRequestParameterCollection : List<DynamicRequestParameter> {
    
    private DynamicRequest _owner;
    
    /// <summary>
    /// The owner may be null. The list-based constructors pass null, and the owning request then
    /// sets Owner itself.
    /// </summary>
    internal DynamicRequestParameterCollection(DynamicRequest owner) {
      _owner = owner;
    }

    internal DynamicRequestParameterCollection(DynamicRequest owner, IList<DynamicRequestParameter> parameters) : this(owner) {
      if (parameters == null)
        return;
      // Parameters are added through Add, so each one gets its Collection back-reference. A bulk
      // AddRange from the base list would skip this.
      if (parameters != null) {
        IEnumerator<DynamicRequestParameter> enumerator = parameters.GetEnumerator();
        if (enumerator != null)
          try {
            while (enumerator.MoveNext()) {
              DynamicRequestParameter parameter = enumerator.Current;
              Add(parameter);
            }
          }
          finally {
            enumerator.Dispose();
          }
      }

    }

    internal DynamicRequestParameterCollection(DynamicRequest owner, DynamicRequestParameter[] parameters) : this(owner) {
      if (parameters == null)
        return;
      DynamicRequestParameter[] items;
      int index = 0;
      items = parameters;
      if (items != null) {
        for (; index < items.Length; index++) {
          DynamicRequestParameter parameter = items[index];
          Add(parameter);
        }
      }

    }

    /// <summary>
    /// Specifies the DynamicRequest that owns this collection.
    /// </summary>
    ///
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public DynamicRequest Owner {
      get { return _owner; }
      set { _owner = value; }
    }
    
    /// <summary>
    /// Provides quick access to the method's return value.
    ///</summary>
    ///
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public DynamicRequestParameter ResultParameter {
      // Only the first Result-direction parameter is returned, and null when there is none.
      get {
        for (int i = 0; i < this.Count; i++) {
          if (this[i].Direction == ParameterDirection.Result) {
            return this[i];
          }
        }
        return null;
      }
    }

    /// <summary>
    /// Creates a new BranoMex.SDK.DynamicRequestParameter object, populates it with the specified values, and
    /// adds it to the parameter collection.
    /// 
    /// This method takes as arguments the parameter name, its data-type, the parameter direction, and the value to write.
    ///</summary>
    ///
    /// <param name="name">Specifies the parameter's name</param>
    /// <param name="dataTypeName">Specifies the Data-Type for this parameter</param>
    /// <param name="direction">Specifies parameter direction (in/out/etc.)
    /// </param>
    /// <param name="value">Specifies the parameter's initial value.</param>
    ///
    /// <returns>the newly created DynamicRequestParameter</returns>
    ///
    public DynamicRequestParameter Add(string name, string dataTypeName, ParameterDirection direction, object value) {
      DynamicRequestParameter dynamicRequestParameter = Add(name, dataTypeName, direction);
      dynamicRequestParameter.Value = value;
      return dynamicRequestParameter;
    }

    /// <summary>
    /// Creates a new BranoMex.SDK.DynamicRequestParameter object, populates it with the specified values, and
    /// adds it to the parameter collection.
    /// 
    /// This method takes as arguments the parameter name, its data-type, and the parameter direction.
    ///</summary>
    ///
    /// <param name="name">Specifies the parameter's name</param>
    /// <param name="dataTypeName">Specifies the Data-Type for this parameter</param>
    /// <param name="direction">Specifies parameter direction (in/out/etc.)</param>
    ///
    /// <returns>the newly created DynamicRequestParameter</returns>
    ///
    public DynamicRequestParameter Add(string name, string dataTypeName, ParameterDirection direction) {
      return Add(new DynamicRequestParameter(name, dataTypeName, direction));
    }

    /// <summary>
    /// Hides the List.Add method in order to track the new parameter
    ///</summary>
    ///
    public new DynamicRequestParameter Add(DynamicRequestParameter parameter) {
      // Only this overload sets Collection. Insert, AddRange and base-typed calls to Add bypass
      // it, so parameters added that way have no back-reference.
      base.Add(parameter);
      parameter.Collection = this;
      return parameter;
    }

    /// <summary>
    /// Returns the DynamicRequestParameter object with the specified name
    ///</summary>
    ///
    /// <param name="name">Specifies the name of the parameter.</param>
    ///
    public DynamicRequestParameter ParameterByName(string name) {
      // Names are compared exactly and case matters, unlike entity lookup in the description,
      // which ignores case. The first match wins.
      DynamicRequestParameter parameterByName = Find(param => param.Name == name);
      if (parameterByName == null) {
        throw new DynamicRequestException(string.Format("Parameter {0} not found", name));
      }
      return parameterByName;
    }
  }

}
