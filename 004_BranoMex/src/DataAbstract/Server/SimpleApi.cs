/*
 * Carries a simple data request across the BranoMex.SDK remoting layer and exposes client proxies
 * for the SimpleDataAbstractService interface. SimpleRequestInfo holds the request fields and
 * streams them in one of two field orders, chosen by the serializer. Its activator gives the SDK a
 * way to create empty instances. The synchronous proxy builds a request message, writes the
 * argument, dispatches it over the client channel and reads the reply value "Result" from the same
 * message. The asynchronous proxy splits this into a Begin call that dispatches and an End call
 * that reads, and static Co classes wrap the proxy constructors.
 */
using System;
using System.Reflection;
using BranoMex.SDK;
using BranoMex.SDK.Types;
namespace BranoMex.DataAbstract.Server {
  #region Request Info Type
  /// <summary>
  /// Request description; ReadComplex and WriteComplex read and write its properties, and the
  /// Remotable attribute names the activator that builds an empty instance.
  /// </summary>
  [Serializable]
  [Obfuscation(Exclude=true)]
  [BranoMex.SDK.Remotable(ActivatorClass=typeof(BranoMex.DataAbstract.Server.SimpleRequestInfo_Activator))]
  public class SimpleRequestInfo  : BranoMex.SDK.Types.ComplexType
  {
    #region Fields
    /// <summary>
    /// These backing fields are changed only through the property setters, so each change raises
    /// TriggerPropertyChanged with the property name.
    /// </summary>
    private string ___SQL;
    private string ___Table;
    private string ___Where;
    private SimpleDataParameter[] ___Parameters;
    private int ___MaxRecords;
    private bool ___IncludeSchema;
    private bool ___SimpleMode;
    #endregion
    
    #region Property Implementations
    
    /// <summary>
    /// The Utf8String format here matches the ReadUtf8String and WriteUtf8String calls used for
    /// this property in the streaming methods.
    /// </summary>
    [StreamAs(BranoMex.SDK.StreamingFormat.Utf8String)]
    public virtual string SQL
    {
      get { return ___SQL; }
      set
      {
        ___SQL = value;
        TriggerPropertyChanged("SQL");
      }
    }
    
    
    [StreamAs(BranoMex.SDK.StreamingFormat.Utf8String)]
    public virtual string Table
    {
      get { return ___Table; }
      set
      {
        ___Table = value;
        TriggerPropertyChanged("Table");
      }
    }
    
    
    [StreamAs(BranoMex.SDK.StreamingFormat.Utf8String)]
    public virtual string Where
    {
      get { return ___Where; }
      set
      {
        ___Where = value;
        TriggerPropertyChanged("Where");
      }
    }
    
    
    /// <summary>
    /// Streamed as a whole array with the default format; a null array is handed to the serializer
    /// as it is.
    /// </summary>
    public virtual SimpleDataParameter[] Parameters
    {
      get { return ___Parameters; }
      set
      {
        ___Parameters = value;
        TriggerPropertyChanged("Parameters");
      }
    }
    
    
    public virtual int MaxRecords
    {
      get { return ___MaxRecords; }
      set
      {
        ___MaxRecords = value;
        TriggerPropertyChanged("MaxRecords");
      }
    }
    
    
    public virtual bool IncludeSchema
    {
      get { return ___IncludeSchema; }
      set
      {
        ___IncludeSchema = value;
        TriggerPropertyChanged("IncludeSchema");
      }
    }
    
    
    public virtual bool SimpleMode
    {
      get { return ___SimpleMode; }
      set
      {
        ___SimpleMode = value;
        TriggerPropertyChanged("SimpleMode");
      }
    }
    
    
    #endregion
    
    #region Struct Serialization
    /// <summary>
    /// Reads go through the property setters, so every field read also raises a property change
    /// notification.
    /// </summary>
    public override void ReadComplex(BranoMex.SDK.Serializer serializer)
    {
      // Reads must follow exactly the order WriteComplex uses for the same RecordStrictOrder
      // value: declaration order when strict, otherwise sorted by field name, so IncludeSchema
      // comes first and Where last.
      if (serializer.RecordStrictOrder)
      {
        SQL = serializer.ReadUtf8String("SQL");
        Table = serializer.ReadUtf8String("Table");
        Where = serializer.ReadUtf8String("Where");
        Parameters = ((SimpleDataParameter[])(serializer.Read("Parameters", typeof(SimpleDataParameter[]), StreamingFormat.Default)));
        MaxRecords = serializer.ReadInt32("MaxRecords");
        IncludeSchema = serializer.ReadBoolean("IncludeSchema");
        SimpleMode = serializer.ReadBoolean("SimpleMode");
      }
      else
      {
        IncludeSchema = serializer.ReadBoolean("IncludeSchema");
        MaxRecords = serializer.ReadInt32("MaxRecords");
        Parameters = ((SimpleDataParameter[])(serializer.Read("Parameters", typeof(SimpleDataParameter[]), StreamingFormat.Default)));
        SimpleMode = serializer.ReadBoolean("SimpleMode");
        SQL = serializer.ReadUtf8String("SQL");
        Table = serializer.ReadUtf8String("Table");
        Where = serializer.ReadUtf8String("Where");
      }
    }
    
    /// <summary>
    /// Writes the current property values; both branches mirror the orders in ReadComplex.
    /// </summary>
    public override void WriteComplex(BranoMex.SDK.Serializer serializer)
    {
      if (serializer.RecordStrictOrder)
      {
        serializer.WriteUtf8String("SQL", SQL);
        serializer.WriteUtf8String("Table", Table);
        serializer.WriteUtf8String("Where", Where);
        serializer.Write("Parameters", Parameters, typeof(SimpleDataParameter[]), StreamingFormat.Default);
        serializer.WriteInt32("MaxRecords", MaxRecords);
        serializer.WriteBoolean("IncludeSchema", IncludeSchema);
        serializer.WriteBoolean("SimpleMode", SimpleMode);
      }
      else
      {
        // Sorted by field name: IncludeSchema, MaxRecords, Parameters, SimpleMode, SQL, Table,
        // Where.
        serializer.WriteBoolean("IncludeSchema", IncludeSchema);
        serializer.WriteInt32("MaxRecords", MaxRecords);
        serializer.Write("Parameters", Parameters, typeof(SimpleDataParameter[]), StreamingFormat.Default);
        serializer.WriteBoolean("SimpleMode", SimpleMode);
        serializer.WriteUtf8String("SQL", SQL);
        serializer.WriteUtf8String("Table", Table);
        serializer.WriteUtf8String("Where", Where);
      }
    }
    #endregion
  }
  #endregion
}
#region Activators
namespace BranoMex.DataAbstract.Server {
  /// <summary>
  /// Named by the Remotable attribute on SimpleRequestInfo; CreateInstance returns a new request
  /// with every field at its default value.
  /// </summary>
  [Obfuscation(Exclude=true, ApplyToMembers=false)]
  public class SimpleRequestInfo_Activator : BranoMex.SDK.ITypeActivator
  {
    public SimpleRequestInfo_Activator() {}
    public Object CreateInstance()
    {
      return new SimpleRequestInfo();
    }
  }
}
#endregion

namespace BranoMex.DataAbstract.Server {
  /// <summary>
  /// Synchronous client proxy; each call reads the reply from its message after
  /// ClientChannel.Dispatch returns.
  /// </summary>
  public class SimpleDataAbstractService_Proxy : BranoMex.DataAbstract.Server.DataAbstractService_Proxy, BranoMex.DataAbstract.Server.ISimpleDataAbstractService
  {
    #region Constructors
    /// <summary>
    /// Each constructor passes its arguments unchanged to the DataAbstractService_Proxy base.
    /// </summary>
    public SimpleDataAbstractService_Proxy(BranoMex.SDK.IMessage aMessage, BranoMex.SDK.IClientChannel aClientChannel) : base(aMessage, aClientChannel) {}
    public SimpleDataAbstractService_Proxy(BranoMex.SDK.IMessage aMessage, BranoMex.SDK.IClientChannel aClientChannel, string anInterfaceName) : base(aMessage, aClientChannel, anInterfaceName) {}
    public SimpleDataAbstractService_Proxy(BranoMex.SDK.IRemoteService aRemoteService) : base(aRemoteService) {}
    public SimpleDataAbstractService_Proxy(BranoMex.SDK.IRemoteService aRemoteService, string anInterfaceName) : base(aRemoteService, anInterfaceName) {}
    public SimpleDataAbstractService_Proxy(System.Uri anUri) : base(anUri) {}
    public SimpleDataAbstractService_Proxy(string aUrl) : base(aUrl) {}
    #endregion
    
    #region Property Implementations
    /// <summary>
    /// Both proxy classes return this same name.
    /// </summary>
    public override string InterfaceName
    {
      get
      {
        return "SimpleDataAbstractService";
      }
    }
    
    #endregion
    
    #region Methods
    /// <summary>
    /// Sends the request array and returns the SimpleDataResult array read from the reply value
    /// "Result".
    /// </summary>
    public virtual BranoMex.DataAbstract.Server.SimpleDataResult[] SimpleGetData(BranoMex.DataAbstract.Server.SimpleRequestInfo[] Request)
    {
      IMessage __localMessage = ___GetMessage();
      try
      {
        // The header is set before any argument is written, and the message is finalized before
        // dispatch; both methods keep the order initialize, write, finalize, dispatch, read.
        __localMessage.InitializeRequestMessage(ClientChannel as IChannel, "DataAbstractSimple", this.ActiveInterfaceName, "SimpleGetData");
        __localMessage.Write("Request", Request, typeof(BranoMex.DataAbstract.Server.SimpleRequestInfo[]), StreamingFormat.Default);
        
        __localMessage.FinalizeMessage();
        // The reply is read afterwards from this same message object rather than from a returned
        // value.
        ClientChannel.Dispatch(__localMessage);
        return ((BranoMex.DataAbstract.Server.SimpleDataResult[])(__localMessage.Read("Result", typeof(BranoMex.DataAbstract.Server.SimpleDataResult[]), StreamingFormat.Default)));
      }
      finally
      {
        // Runs whether the call succeeds or throws, so the message obtained from ___GetMessage is
        // always passed to ___ClearMessage.
        ___ClearMessage(__localMessage);
      }
    }
    
    /// <summary>
    /// Same sequence as SimpleGetData, but the argument is written under the name "aDelta" and the
    /// result is read as a SimpleDelta array.
    /// </summary>
    public virtual BranoMex.DataAbstract.Server.SimpleDelta[] SimpleUpdateData(BranoMex.DataAbstract.Server.SimpleDelta[] aDelta)
    {
      IMessage __localMessage = ___GetMessage();
      try
      {
        __localMessage.InitializeRequestMessage(ClientChannel as IChannel, "DataAbstractSimple", this.ActiveInterfaceName, "SimpleUpdateData");
        __localMessage.Write("aDelta", aDelta, typeof(BranoMex.DataAbstract.Server.SimpleDelta[]), StreamingFormat.Default);
        
        __localMessage.FinalizeMessage();
        ClientChannel.Dispatch(__localMessage);
        return ((BranoMex.DataAbstract.Server.SimpleDelta[])(__localMessage.Read("Result", typeof(BranoMex.DataAbstract.Server.SimpleDelta[]), StreamingFormat.Default)));
      }
      finally
      {
        ___ClearMessage(__localMessage);
      }
    }
    
    #endregion
  }
  
  /// <summary>
  /// Factories that return the proxy typed as the interface; the as cast always succeeds because
  /// the proxy class implements ISimpleDataAbstractService.
  /// </summary>
  public static class CoSimpleDataAbstractService
  {
    #region Create Methods
    public static BranoMex.DataAbstract.Server.ISimpleDataAbstractService Create(BranoMex.SDK.IMessage message, BranoMex.SDK.IClientChannel clientChannel)
    {
      return new BranoMex.DataAbstract.Server.SimpleDataAbstractService_Proxy(message, clientChannel) as BranoMex.DataAbstract.Server.ISimpleDataAbstractService;
    }
    
    public static BranoMex.DataAbstract.Server.ISimpleDataAbstractService Create(BranoMex.SDK.IRemoteService remoteService)
    {
      return new BranoMex.DataAbstract.Server.SimpleDataAbstractService_Proxy(remoteService) as BranoMex.DataAbstract.Server.ISimpleDataAbstractService;
    }
    
    public static BranoMex.DataAbstract.Server.ISimpleDataAbstractService Create(System.Uri uri)
    {
      return new BranoMex.DataAbstract.Server.SimpleDataAbstractService_Proxy(uri) as BranoMex.DataAbstract.Server.ISimpleDataAbstractService;
    }
    
    public static BranoMex.DataAbstract.Server.ISimpleDataAbstractService Create(string url)
    {
      return new BranoMex.DataAbstract.Server.SimpleDataAbstractService_Proxy(url) as BranoMex.DataAbstract.Server.ISimpleDataAbstractService;
    }
    
    #endregion
  }
}
namespace BranoMex.DataAbstract.Server {
  /// <summary>
  /// Asynchronous client proxy for the same two calls; the message outlives the Begin call and is
  /// cleared in the matching End call.
  /// </summary>
  public class SimpleDataAbstractService_AsyncProxy : BranoMex.DataAbstract.Server.DataAbstractService_AsyncProxy, BranoMex.DataAbstract.Server.ISimpleDataAbstractService_Async
  {
    #region Constructors
    public SimpleDataAbstractService_AsyncProxy(BranoMex.SDK.IMessage aMessage, BranoMex.SDK.IClientChannel aClientChannel) : base(aMessage, aClientChannel) {}
    public SimpleDataAbstractService_AsyncProxy(BranoMex.SDK.IMessage aMessage, BranoMex.SDK.IClientChannel aClientChannel, string anInterfaceName) : base(aMessage, aClientChannel, anInterfaceName) {}
    public SimpleDataAbstractService_AsyncProxy(BranoMex.SDK.IRemoteService aRemoteService) : base(aRemoteService) {}
    public SimpleDataAbstractService_AsyncProxy(BranoMex.SDK.IRemoteService aRemoteService, string anInterfaceName) : base(aRemoteService, anInterfaceName) {}
    public SimpleDataAbstractService_AsyncProxy(System.Uri anUri) : base(anUri) {}
    public SimpleDataAbstractService_AsyncProxy(string aUrl) : base(aUrl) {}
    #endregion
    
    #region Property Implementations
    public override string InterfaceName
    {
      get
      {
        return "SimpleDataAbstractService";
      }
    }
    
    #endregion
    
    #region Methods
    /// <summary>
    /// Writes and finalizes the request as the synchronous proxy does, then hands the message,
    /// callback and user data to AsyncDispatch and returns its result.
    /// </summary>
    public virtual System.IAsyncResult BeginSimpleGetData(BranoMex.DataAbstract.Server.SimpleRequestInfo[] Request, System.AsyncCallback ___callback, object ___userData)
    {
      IMessage __localMessage = ___GetMessage();
      
      try
      {
        __localMessage.InitializeRequestMessage(this.ClientChannel as IChannel, "DataAbstractSimple", this.ActiveInterfaceName, "SimpleGetData");
        __localMessage.Write("Request", Request, typeof(BranoMex.DataAbstract.Server.SimpleRequestInfo[]), StreamingFormat.Default);
        __localMessage.FinalizeMessage();
        // On success the message is not cleared here, because EndSimpleGetData reads the result
        // from it and clears it; each Begin call therefore needs a matching End call.
        return this.ClientChannel.AsyncDispatch(__localMessage, ___callback, ___userData) as IAsyncResult;
      }
      catch (System.Exception)
      {
        // If building or dispatching fails, no End call will follow, so the message is cleared
        // here before the exception is rethrown unchanged.
        ___ClearMessage(__localMessage);
        throw;
      }
    }
    
    /// <summary>
    /// Takes the message back from the async result, reads "Result" and clears the message even if
    /// reading throws.
    /// </summary>
    public virtual BranoMex.DataAbstract.Server.SimpleDataResult[] EndSimpleGetData(IAsyncResult ___asyncResult)
    {
      // An IAsyncResult that is not an IClientAsyncResult throws InvalidCastException here, before
      // the try, so nothing is cleared.
      IMessage __localMessage = ((IClientAsyncResult)(___asyncResult)).Message;
      try
      {
        return ((BranoMex.DataAbstract.Server.SimpleDataResult[])(__localMessage.Read("Result", typeof(BranoMex.DataAbstract.Server.SimpleDataResult[]), StreamingFormat.Default)));
      }
      finally
      {
        ___ClearMessage(__localMessage);
      }
    }
    
    /// <summary>
    /// Same as BeginSimpleGetData, with the SimpleDelta array written under "aDelta".
    /// </summary>
    public virtual System.IAsyncResult BeginSimpleUpdateData(BranoMex.DataAbstract.Server.SimpleDelta[] aDelta, System.AsyncCallback ___callback, object ___userData)
    {
      IMessage __localMessage = ___GetMessage();
      
      try
      {
        __localMessage.InitializeRequestMessage(this.ClientChannel as IChannel, "DataAbstractSimple", this.ActiveInterfaceName, "SimpleUpdateData");
        __localMessage.Write("aDelta", aDelta, typeof(BranoMex.DataAbstract.Server.SimpleDelta[]), StreamingFormat.Default);
        __localMessage.FinalizeMessage();
        return this.ClientChannel.AsyncDispatch(__localMessage, ___callback, ___userData) as IAsyncResult;
      }
      catch (System.Exception)
      {
        ___ClearMessage(__localMessage);
        throw;
      }
    }
    
    /// <summary>
    /// Counterpart of BeginSimpleUpdateData; reads the SimpleDelta array and clears the message in
    /// finally.
    /// </summary>
    public virtual BranoMex.DataAbstract.Server.SimpleDelta[] EndSimpleUpdateData(IAsyncResult ___asyncResult)
    {
      IMessage __localMessage = ((IClientAsyncResult)(___asyncResult)).Message;
      try
      {
        return ((BranoMex.DataAbstract.Server.SimpleDelta[])(__localMessage.Read("Result", typeof(BranoMex.DataAbstract.Server.SimpleDelta[]), StreamingFormat.Default)));
      }
      finally
      {
        ___ClearMessage(__localMessage);
      }
    }
    
    #endregion
  }
  
  /// <summary>
  /// Asynchronous counterpart of CoSimpleDataAbstractService; each Create passes its arguments to
  /// the matching SimpleDataAbstractService_AsyncProxy constructor.
  /// </summary>
  public static class CoSimpleDataAbstractServiceAsync
  {
    #region Create Methods
    public static BranoMex.DataAbstract.Server.ISimpleDataAbstractService_Async Create(BranoMex.SDK.IMessage message, BranoMex.SDK.IClientChannel clientChannel)
    {
      return new BranoMex.DataAbstract.Server.SimpleDataAbstractService_AsyncProxy(message, clientChannel) as BranoMex.DataAbstract.Server.ISimpleDataAbstractService_Async;
    }
    
    public static BranoMex.DataAbstract.Server.ISimpleDataAbstractService_Async Create(BranoMex.SDK.IRemoteService remoteService)
    {
      return new BranoMex.DataAbstract.Server.SimpleDataAbstractService_AsyncProxy(remoteService) as BranoMex.DataAbstract.Server.ISimpleDataAbstractService_Async;
    }
    
    public static BranoMex.DataAbstract.Server.ISimpleDataAbstractService_Async Create(System.Uri uri)
    {
      return new BranoMex.DataAbstract.Server.SimpleDataAbstractService_AsyncProxy(uri) as BranoMex.DataAbstract.Server.ISimpleDataAbstractService_Async;
    }
    
    public static BranoMex.DataAbstract.Server.ISimpleDataAbstractService_Async Create(string url)
    {
      return new BranoMex.DataAbstract.Server.SimpleDataAbstractService_AsyncProxy(url) as BranoMex.DataAbstract.Server.ISimpleDataAbstractService_Async;
    }
    #endregion
  }
}
