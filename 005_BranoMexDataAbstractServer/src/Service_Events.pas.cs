/*
 * Defines event argument types. They carry a connection's transaction step, a schema name and
 * ServiceSchema, an auto-created business processor, or a DataAbstractService with the inputs of
 * its schema, data, update and command calls. Most values are fixed at construction. The writable
 * ones (CanContinue, ServiceSchemaName, both ServiceSchema setters, AutoTransaction, Error,
 * Command, AffectedRows) are what a handler can change. A proxy class turns
 * IDataChangeNotification calls into event messages sent over the server event channel.
 */
namespace BranoMex.DataAbstract.Server
{
  using System;
  using System.Data;
  using System.Xml;

  using Schema;
  using BranoMex.SDK.Types;

  using BranoMex.Common.Collections;
  using BranoMex.DataAbstract.Server.Resources;
  using BranoMex.SDK;
  using BranoMex.SDK.Server;
	
  /// <summary>
  /// Carries the connection, the transaction and the stage of a transaction operation, plus a
  /// CanContinue flag that a handler may clear while the stage allows it.
  /// </summary>
  public class TransactionOperationEventArgs : AbstractConnectionEventArgs {
      public TransactionOperationEventArgs(IAbstractConnection connection, IDbTransaction transaction, TransactionStatus status)
          : base(connection){
        // The flag defaults to true, so it reads true unless a handler changes it.
        fCanContinue = true;
        fTransaction = transaction;
        fStatus = status;        
      }

      public TransactionStatus Status	{
        get { return fStatus; }
      }
      
      public IDbTransaction Transaction	{
        get { return fTransaction; }
      }

		  public bool CanContinue	{
        get { return fCanContinue; }
        set  { 
          // The three After stages lock the flag: with Status AfterCommit, setting CanContinue
          // throws DAException, while any other status stores the value. Reading is never
          // restricted.
          if (fStatus == TransactionStatus.AfterBegin ||
              fStatus == TransactionStatus.AfterCommit ||
              fStatus == TransactionStatus.AfterRollBack) 
            throw new DAException("CanContinue can only be set before an operation begins");		  
          fCanContinue = value; 
        }
      }
      
      private bool fCanContinue;      
      private readonly TransactionStatus fStatus;
      private readonly IDbTransaction fTransaction;
  }

  /// <summary>
  /// Both properties are settable, so a handler can change the schema name to look up or assign a
  /// ServiceSchema itself. ServiceSchema stays null until something sets it.
  /// </summary>
  public class BeforeFindServiceSchemaEventArgs : EventArgs {
      public BeforeFindServiceSchemaEventArgs(string schemaName)
          :base(){
        fServiceSchemaName = schemaName;      
      }
      
      public string ServiceSchemaName {
        get {return fServiceSchemaName;}
        set {fServiceSchemaName = value;}
      }

      public ServiceSchema ServiceSchema {
        get {return fServiceSchema;}
        set {fServiceSchema = value;}
      }
      
      private string fServiceSchemaName;
      private ServiceSchema fServiceSchema;
  }

  /// <summary>
  /// Unlike the find arguments, the schema is fixed at construction and only its name can be
  /// replaced.
  /// </summary>
  public class ServiceSchemaOperationEventArgs : EventArgs {
      public ServiceSchemaOperationEventArgs(string schemaName, ServiceSchema schema) 
          : base(){
        fServiceSchemaName = schemaName;
        fServiceSchema = schema;           
      }
      
      public string ServiceSchemaName {
        get {return fServiceSchemaName;}
        set {fServiceSchemaName = value;}
      }

      public ServiceSchema ServiceSchema {
        get {return fServiceSchema;}
      }
      
      private string fServiceSchemaName;
      private readonly ServiceSchema fServiceSchema;
  }

  /// <summary>
  /// Stores the given business processor reference as is; the property returns that same object.
  /// </summary>
  public class BusinessProcessorAutoCreatedEventArgs : EventArgs {
      public BusinessProcessorAutoCreatedEventArgs(BusinessProcessor businessProcessor) 
          : base(){
        fBusinessProcessor = businessProcessor;
      }

      public BusinessProcessor BusinessProcessor {
        get { return fBusinessProcessor; }
      }
      
      private readonly BusinessProcessor fBusinessProcessor;
  }

  /// <summary>
  /// Base for the service-level arguments below; each subclass adds the inputs of one call to the
  /// Service reference.
  /// </summary>
  public class DataAbstractServiceEventArgs : EventArgs {
    public DataAbstractServiceEventArgs(DataAbstractService service):base(){
      fService = service;
    }
    
    public DataAbstractService Service{
      get{return fService;}
    }
    
    private readonly DataAbstractService fService;
  }

  /// <summary>
  /// The XmlDocument reference is fixed, but the document object itself is shared, not copied, so
  /// its content can still be modified.
  /// </summary>
  public class DataAbstractServiceReturnXmlEventArgs : DataAbstractServiceEventArgs {
    public DataAbstractServiceReturnXmlEventArgs(DataAbstractService service, XmlDocument xml)
    :base(service){
      fXml = xml;
    }
    
    public XmlDocument XmlDocument{
      get{return fXml;}
    }
    
    private readonly XmlDocument fXml;
  }

  public class DataAbstractServiceGetSchemaEventArgs : DataAbstractServiceEventArgs {
    public DataAbstractServiceGetSchemaEventArgs(DataAbstractService service, string filter)
    :base(service){
      fFilter = filter;
    }
    
    public string Filter{
      get{return fFilter;}
    }

    private readonly string fFilter;
  }

  /// <summary>
  /// Extends the schema-request arguments with an XmlDocument, so a handler sees both the filter
  /// and the document.
  /// </summary>
  public class DataAbstractServiceAfterGetSchemaEventArgs : DataAbstractServiceGetSchemaEventArgs {
    public DataAbstractServiceAfterGetSchemaEventArgs(DataAbstractService service, string filter, XmlDocument xml)
    :base(service, filter){
      fXml = xml;
    }
    
    public XmlDocument XmlDocument{
      get{return fXml;}
    }    

    private readonly XmlDocument fXml;
  }

  /// <summary>
  /// Stores both arrays as given. The properties return the same instances, so a handler that
  /// changes an element changes the caller's array.
  /// </summary>
  public class DataAbstractServiceGetDataEventArgs : DataAbstractServiceEventArgs {
    public DataAbstractServiceGetDataEventArgs(DataAbstractService service, string[] tableNames, TableRequestInfo[] tableRequests)
    :base(service){
      fTableNames = tableNames;
      fTableRequests = tableRequests;
    }

    public string[] TableNameArray{
      get {
        return fTableNames;
      }
    }

    public TableRequestInfo[] TableRequestInfoArray{
      get {
        return fTableRequests;
      }
    }

    private readonly string[] fTableNames;
    private readonly TableRequestInfo[] fTableRequests;
  }

  public class DataAbstractServiceUpdateDataEventArgs : DataAbstractServiceEventArgs {
    public DataAbstractServiceUpdateDataEventArgs(DataAbstractService service, NamedObjectCollection<Delta> deltas)
    :base(service){
      // AutoTransaction starts true and Error starts null; both can be set by a handler, while the
      // delta collection reference stays fixed.
      fAutoTransaction = true;
      fDeltas = deltas;
    }

    public NamedObjectCollection<Delta> Deltas{
      get {
        return fDeltas;
      }
    }
    
    public bool AutoTransaction{
      get {
        return fAutoTransaction;
      }
      set {
        fAutoTransaction = value;
      }
    }
    
    public Exception Error {
      get {
        return fError;
      }
      set {
        fError = value;
      }
    }

    private bool fAutoTransaction;
    private readonly NamedObjectCollection<Delta> fDeltas;
    private Exception fError;
  }

  public class DataAbstractServiceExecuteCommandEventArgs : DataAbstractServiceEventArgs {
    public DataAbstractServiceExecuteCommandEventArgs(DataAbstractService service, 
                                                      IDbCommand command,
                                                      string commandName, DataParameter[] parameters)
    :base(service){
      // AffectedRows starts at -1 and stays so until a handler sets it. Command can be swapped;
      // the name and parameters cannot.
      fAffectedRows = -1;
      fCommand = command;
      fCommandName = commandName;
      fParameters = parameters;
    }

    public IDbCommand Command {
      get {
        return fCommand;
      }
      set {
        fCommand = value;
      }
    }

    public string CommandName {
      get {
        return fCommandName;
      }
    }

    public DataParameter[] ParameterArray {
      get {
        return fParameters;
      }
    }
    
    public int AffectedRows {
      get {
        return fAffectedRows;
      }
      set {
        fAffectedRows = value;
      }
    }

    private readonly string fCommandName;
    private readonly DataParameter[] fParameters;
    private IDbCommand fCommand;
    private int fAffectedRows;
  }

  /// <summary>
  /// Implements IDataChangeNotification by building an event message for each call and dispatching
  /// it to the event targets given at construction.
  /// </summary>
  [EventSinkProxy(Name="DataChangeNotification", EventSink=typeof(IDataChangeNotification))]
  public class DataChangeNotification_EventSinkProxy : EventSinkProxy, IDataChangeNotification{
    public DataChangeNotification_EventSinkProxy(IMessage message, IServerEventChannel channel, IEventTargets eventTargets)
      :base(message, channel, eventTargets){
    }

    protected override string __GetInterfaceName(){
      return "DataChangeNotification";
    }

	  protected override Type __GetEventSinkType(){
      return typeof(IDataChangeNotification);
    }

    /// <summary>
    /// The order is fixed: initialize the event under the interface name, write the table name as
    /// UTF-8 and the delta as Binary, finalize, and only then dispatch, so the targets receive a
    /// complete message.
    /// </summary>
    public virtual void OnDataTableChanged(string aTableName, Binary aDelta){
      __Message.InitializeEventMessage(__ServerEventChannel, __GetInterfaceName(), "OnDataTableChanged");			
      __Message.WriteUtf8String("aTableName", aTableName);
	    __Message.Write("aDelta", aDelta, typeof(Binary), StreamingFormat.Default);
      __Message.FinalizeMessage();
      __ServerEventChannel.DispatchEvent(__Message, __GetEventSinkType(), __EventTargets);
    }
  }
}
