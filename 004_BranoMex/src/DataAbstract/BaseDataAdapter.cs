using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Linq;
using System.Resources;
using System.Runtime.Remoting;
using System.Text;
using System.Threading;

using BranoMex.SDK;
using BranoMex.SDK.Types;
using BranoMex.DataAbstract.Common;
using BranoMex.DataAbstract.Schema;
using BranoMex.DataAbstract.Server;

#if !(CF || NETFX_CORE || SILVERLIGHT || BUILDING_TRIAL)
namespace BranoMex.DataAbstract
{
  /// <summary>
  /// Base DataAdapter class. This should not be used directly except by vendors who wish to write custom DataAdapters or DAbstract developers
  ///	 who wish to write new implemetations of DataAdapters.
  /// </summary>
#if !COMPACTFX45
  [System.ComponentModel.Designer("BranoMex.DataAbstract.Designtime.RemoteDataAdapterDesigner, BranoMex.DataAbstract.DesignTime, Version=10.0.0.1623, Culture=neutral, PublicKeyToken=3df3cad1b7aa5098")]
#endif
  public abstract class BaseDataAdapter : BaseComponent, ISupportInitialize, IScriptContext {
    #region Private and Protected fields
    protected const string CATEGORY_COMMUNICATION = "Communication";
    protected const string CATEGORY_LOGIN = "Login";
	protected const string CATEGORY_METHODBINDING = "Dynamic Method Binding";
	protected const string CATEGORY_OPTIONS = "Options";
	protected const string STREAMING_CATEGORY = "Streaming";
	
    protected const string SERVICE_LOGIN = "LoginService";
    protected const string SERVICE_DATA = "DataService";

    private object fSyncRoot;
    private DataAdapterStatus fStatus;
    protected Schema.Schema fSchema;
    private bool fCacheSchema;
    private bool fAcceptChangesDuringFill;
    private bool fAcceptChangesDuringUpdate;
    private FailureBehavior fFailureBehavior;
    private bool fGetSchemaOnFirstFill;
    #endregion

    #region Private, Protected and internal Methods
    /// <summary>
    /// Helper method that is used within the DataAdapter.UpdateBase methods to check
    /// for delta operations that have failed and collect them into the aChanges List
    /// </summary>
    /// <param name="aDelta">The Delta that will be examined for Failure Changes</param>
    /// <param name="aChanges">The list that failures will be added to</param>
    /// <param name="aFailureMessage"></param>
    protected void CheckFailures(Delta aDelta, List<DeltaChange> aChanges, StringBuilder aFailureMessage) {
      if (aDelta.Count == 0) return;
      aChanges.Capacity = aChanges.Capacity + aDelta.Count; // we know we'll have as many errors as we have count
      SchemaField[] keys = aDelta.Schema.Fields.GetPrimaryKeyFields();
      for (int i = 0; i < aDelta.Count; i++) {
        var change = aDelta[i];
        aFailureMessage.Append(string.Format("({0}) ", aDelta.Name));
        if (change.Status == ChangeStatus.Failed) {
          aChanges.Add(change);

          if (keys.Length > 0) {
            for (int j = 0; j < keys.Length; ++j) {
              object keyValue = change.NewValues[keys[j].Name];
              if (keyValue == null) keyValue = change.OldValues[keys[j].Name];
              if (keyValue == null) keyValue = "(null)";
              aFailureMessage.Append(keyValue.ToString());
              if (j == keys.Length - 1)
                aFailureMessage.Append(": ");
              else
                aFailureMessage.Append(", ");
            }
          }
          aFailureMessage.Append(change.Message);
          aFailureMessage.Append("\r\n");
        }
      }
    }
    #endregion
    #region Critical Sections
    /// <summary>
    /// Used internally not to cause sync problems
    /// </summary>
    /// <param name="status">What kind of status should be set</param>
    protected void EnterCriticalSection(DataAdapterStatus status) {
      Monitor.Enter(fSyncRoot);
      fStatus = status;
    }
    /// <summary>
    /// Used internally after a call to EnterCriticalSection
    /// </summary>
    protected void ExitCriticalSection() {
      Monitor.Exit(fSyncRoot);
      fStatus = DataAdapterStatus.Idle;
    }
    #endregion
    #region Public Interface
    /// <summary>
    /// Forces the adapter to discard its cached schema. The next time ReadSchema
    /// is requested, the schema will be reassembled from scratch.
    /// </summary>
    public void FlushSchema() {
      fSchema = null;
    }
    /// <summary>
    /// Tells the adapter to remember the name of the DataTable being read 
    /// and use that value in calls to Update, or to read the name of the 
    /// target table from the Schema node of the DataSet being passed into Update
    /// </summary>
    [DefaultValue(true)]
    [Category(CATEGORY_OPTIONS)]
    public bool CacheSchema {
      get { return fCacheSchema; }
      set { fCacheSchema = value; }
    }
    [Browsable(false)]
    public Schema.Schema Schema { get { return ReadSchema(false); } }
    [Browsable(false)]
    public DataAdapterStatus Status { get { return fStatus; } }
    /// <summary>
    /// Tells the adapter to automatically call DataSet.AcceptChanges after it has
    /// successfully filled it with new data in a call to Fill
    /// </summary>
    [DefaultValue(true)]
    [Category(CATEGORY_OPTIONS)]
    public bool AcceptChangesDuringFill {
      get { return fAcceptChangesDuringFill; }
      set { fAcceptChangesDuringFill = value; }
    }
    /// <summary>
    /// Tells the adapter to automatically call DataSet.AcceptChanges after 
    /// it has successfully persisted all changes in a call to Update
    /// </summary>
    [DefaultValue(true)]
    [Category(CATEGORY_OPTIONS)]
    public bool AcceptChangesDuringUpdate {
      get { return fAcceptChangesDuringUpdate; }
      set { fAcceptChangesDuringUpdate = value; }
    }
	
	private bool fDynamicSelect = false;
	/// <summary>
	/// Specifies whether the adapter should include all available fields in a select statement (the default) or only those modified by delta update operations
	/// </summary>
	[Category(CATEGORY_OPTIONS)]
	[DefaultValue(false)]
	public bool DynamicSelect {
		get { return fDynamicSelect; }
		set { fDynamicSelect = value; }
	}
	/// <summary>
	/// Tells the adapter what to do when a datachange fails during a call to Update
	/// </summary>
	[Category(CATEGORY_OPTIONS)]
	[DefaultValue(FailureBehavior.Both)]
	public FailureBehavior FailureBehavior {
		get { return fFailureBehavior; }
		set { fFailureBehavior = value; }
	}
	/// <summary>
	/// Specifes whether the schema should be fetched when the adapter is initialized. If false, the schema will be fetched (and cached, if CacheSchema is active) on the next call to Fill.
	/// </summary>
	[Category(CATEGORY_OPTIONS)]
	[DefaultValue(true)]
	public bool GetSchemaOnFirstFill {
		get { return fGetSchemaOnFirstFill; }
		set { fGetSchemaOnFirstFill = value; }
	}
    #endregion

    #region Implementation of ISupportInitialize
    public void BeginInit() {
      
    }

    public void EndInit() {
      
    }
    #endregion

    #region Constructors & destructor...
    protected BaseDataAdapter() : this(false){
    }
    
    protected BaseDataAdapter(bool avoidLicenseCheck) {
      fAutoLoadScripts = true;
      fGetSchemaOnFirstFill = true;
      fAcceptChangesDuringUpdate = true;
      fAcceptChangesDuringFill = true;
      fCacheSchema = true;
      fFailureBehavior = FailureBehavior.Both;
      fSyncRoot = new object();
      fStatus = DataAdapterStatus.Idle;
    }
    
    protected BaseDataAdapter(IContainer container) : this(false) {
    }

    #endregion
    protected class DataUpdateAsyncResult : AsyncResultWrapper {
      public DataUpdateAsyncResult(AsyncCallback callback, Delta[] deltas) : base(callback) {
        fDeltas = deltas;
      }
      private readonly Delta[] fDeltas;
      public Delta[] Deltas { get { return fDeltas; } }
    }

    protected class AsyncResultWrapper : IAsyncResult {
      public AsyncResultWrapper(AsyncCallback cb) {
        fCallback = cb;
      }

      private AsyncCallback fCallback;
      private IAsyncResult fAsyncResult;

      public IAsyncResult AsyncResult {
        get { return fAsyncResult; }
        set { fAsyncResult = value; }
      }

      #region IAsyncResult Members
      public bool IsCompleted {
        get { return fAsyncResult.IsCompleted; }
      }
      public bool CompletedSynchronously {
        get { return fAsyncResult.CompletedSynchronously; }
      }
      public System.Threading.WaitHandle AsyncWaitHandle {
        get { return fAsyncResult.AsyncWaitHandle; }
      }
      public object AsyncState {
        get { return fAsyncResult.AsyncState; }
      }
      public void Callback(IAsyncResult ar) {
        fAsyncResult = ar;
        if (fCallback != null)
          fCallback.Invoke(this);
      }
		#endregion
    }

	#region Execute Command
	private static readonly DataParameter[] EmptyParamsArray = new DataParameter[0];

	public int Execute(string commandName) {
		DataParameter[] outputParameters;
		return this.Execute(commandName, EmptyParamsArray, out outputParameters);
	}
	public int Execute(string commandName, params object[] inputParameters) {
		DataParameter[] outputParameters;
		return this.Execute(commandName, inputParameters, out outputParameters);
	}
	public int Execute(string commandName, object[] inputParameters, out DataParameter[] outputParameterts) {
		int count = inputParameters != null ? inputParameters.Length : 0;
		var realParameters = new DataParameter[count];
		for (int i = 0; i < count; i++)
			realParameters[i] = new DataParameter(null, inputParameters[i]);
		return InternalExecuteCommand(commandName, realParameters, out outputParameterts);
	}
	public int Execute(string commandName, params DataParameter[] inputParameters) {
		DataParameter[] outputParameterts;
		return InternalExecuteCommand(commandName, inputParameters, out outputParameterts);
	}

	public int Execute(string commandName, DataParameter[] inputParameters, out DataParameter[] outputParameterts) {
		return InternalExecuteCommand(commandName, inputParameters, out outputParameterts);
	}
	#endregion

    #region IServerContext Members

    bool IScriptContext.IsServer {
      get { return false; }
    }

    IScriptSession IScriptContext.Session {
      get {
		  return null;
      }
    }

    Schema.Schema IScriptContext.Schema {
      get { return fSchema; }
    }

	#endregion
	#region internal and abstract members
	protected abstract void CheckAdapterSettings();

	protected abstract void InternalUpdate(Delta[] deltas);

	protected abstract IAsyncResult BeginInternalUpdate(Delta[] deltas, AsyncCallback cb, object state);

	protected abstract void EndInternalUpdate(IAsyncResult ar);

	protected abstract Binary ReadStreamerSchema();

	protected abstract int InternalExecuteCommand(string commandName, DataParameter[] inputParameters, out DataParameter[] outputParameterts);

	public abstract Schema.Schema ReadSchema(bool forceRefresh);
	#endregion

    private bool fAutoLoadScripts;
    private IScriptProvider fScriptProvider;
    public virtual void LoadScripts() {
      ReadSchema(true);
    }

    [Category(CATEGORY_OPTIONS)]
    public IScriptProvider ScriptProvider {
      get { return fScriptProvider; }
      set { fScriptProvider = value; }
    }

    [DefaultValue(true)]
    [Category(CATEGORY_OPTIONS)]
    public bool AutoLoadScripts {
      get { return fAutoLoadScripts; }
      set { fAutoLoadScripts = value; }
    }
  }
}
#endif
