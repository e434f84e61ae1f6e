using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Collections.Generic;

using BranoMex.Common;
using BranoMex.Common.Collections;
#if !WPF
using System.Windows.Forms;
using System.Drawing.Design;
using BranoMex.Common.Designtime;
#endif

namespace BranoMex.SDK
{
  [DesignerSerializer("BranoMex.SDK.Designtime.DynamicRequestParametersSerializer, BranoMex.DataAbstract.DesignTime, Version=6.0.39.777, Culture=neutral, PublicKeyToken=3df3cad1b7aa5098", 
                      "System.ComponentModel.Design.Serialization.CodeDomSerializer, System.Design, Version=1.0.5000.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
  public class DynamicRequestParameterCollection : NamedObjectCollection<DynamicRequestParameter>
  {
    private DynamicRequest fOwner;
    #region Implementation
    private DynamicRequestParameter GetResultParameter()
    {
      DynamicRequestParameter ref_ = null;
      if (this != null)
      {
        foreach(DynamicRequestParameter parameter in this)
        {
          if (parameter.Direction == ParameterDirection.Result)
            return parameter;
        }
      }
      return ref_;
    }
    #endregion
    internal DynamicRequestParameterCollection(DynamicRequest aOwner)
    {
      fOwner = aOwner;
    }
    public DynamicRequestParameter Add(string aName, string aDataTypeName, ParameterDirection aDirection)
    {
      DynamicRequestParameter param = new DynamicRequestParameter(aName, aDataTypeName, aDirection);
      Add(param);
      param.Collection = this;
      return param;
    }
    
    public DynamicRequestParameter Add(string aName, string aDataTypeName, ParameterDirection aDirection, object aValue)
    {
      DynamicRequestParameter param = new DynamicRequestParameter(aName, aDataTypeName, aDirection, aValue);
      Add(param);
      param.Collection = this;
      return param;
    }

    public DynamicRequestParameter ParameterByName(string aName)
    {
      DynamicRequestParameter v;
      if (!FindItem(aName, out v))       
        throw new ROException("Parameter {0} not found", aName);
      return v;
    }
  
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    public DynamicRequestParameter ResultParameter
    {
      get { return GetResultParameter();}
    }
    
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    public DynamicRequest Owner
    {
      get {return fOwner;}
      internal set {fOwner = value;}
    }    
  }   

  [System.Drawing.ToolboxBitmap(typeof(BranoMex.DataAbstract.DesigntimeConsts), "Glyphs.DynamicRequest.bmp")]
  public class DynamicRequest : BaseComponent 
  {  
    private DynamicRequestParameterCollection fParameters; 
    private RemoteService fRemoteService = null;
    private string fMethodName = null;
  
    #region Implementation
    #region Private Methods
    private ParameterDirection FlagsToDirection(BranoMex.SDK.Rodl.ParamFlags aParamFlags)
    {
      ParameterDirection res = ParameterDirection.In;
      switch(aParamFlags)
      {
        case BranoMex.SDK.Rodl.ParamFlags.In:
          res = ParameterDirection.In;
          break;
        case BranoMex.SDK.Rodl.ParamFlags.InOut:
          res = ParameterDirection.InOut;
          break;
        case BranoMex.SDK.Rodl.ParamFlags.Out:
          res = ParameterDirection.Out;
          break;
        case BranoMex.SDK.Rodl.ParamFlags.Result:
          res = ParameterDirection.Result;
          break;
      }
      return res;
    }
    #endregion

  #region Public methods

    #region Virtual methods
    protected virtual void InternalMakeRequest() 
    {  
      Validate();  
      
      IMessage msg;
      if (RemoteService.CloneMesage)
        msg = fRemoteService.Message.Clone();
      else 
        msg = fRemoteService.Message;
      msg.InitializeRequestMessage(fRemoteService.Channel, fRemoteService.ServiceName, fMethodName);
      if (Parameters != null)
      {
        foreach(DynamicRequestParameter p in Parameters)                    
        {
          if ( (p.Direction == ParameterDirection.In) || (p.Direction == ParameterDirection.InOut))
            msg.Write(p.Name, p.Value, p.DataType, p.StreamingFormat);
        }  
      }
      
      msg.FinalizeMessage();
      fRemoteService.Channel.Dispatch(msg);  

      if (Parameters != null)
      {      
        foreach(DynamicRequestParameter p in Parameters)               
        {
          if (p.Direction != ParameterDirection.In)
            p.Value = msg.Read(p.Name, p.DataType, p.StreamingFormat);
        }  
      }
    }
    protected virtual void SetupDefaultRequest() {}
    protected virtual void Validate() 
    {  
      if ((fRemoteService == null) || (fRemoteService.Channel == null) || (fRemoteService.Message == null))
        throw new DataAbstract.DACommunicationException(DataAbstract.Properties.Resources.err_InvalidRemoteService);
      if (TypeManager.IsNullOrEmpty(fRemoteService.ServiceName))
        throw new DataAbstract.DACommunicationException(DataAbstract.Properties.Resources.err_UnspecifiedServiceName);
      if (TypeManager.IsNullOrEmpty(fMethodName))
        throw new DataAbstract.DACommunicationException(DataAbstract.Properties.Resources.err_UnspecifiedMethodName);
    }
    #endregion

    #region Constructors
    public DynamicRequest()  
    {
      fParameters = new DynamicRequestParameterCollection(this);
    }

    public DynamicRequest(IContainer Container):this()
    {
    } 
    public DynamicRequest(string aMethodName, RemoteService aRemoteService, DynamicRequestParameterCollection aParameterCollection):this()
    {
      fMethodName = aMethodName;
      fRemoteService = aRemoteService;
      fParameters = aParameterCollection;
    }
    #endregion

    public void MakeRequest() 
    {
      InternalMakeRequest();
    }

    public IAsyncResult BeginMakeRequest(AsyncCallback cb, object state)    
    {
      Validate();  
      IMessage msg;
      if (RemoteService.CloneMesage)
        msg = fRemoteService.Message.Clone();
      else 
        msg = fRemoteService.Message;
      msg.InitializeRequestMessage(fRemoteService.Channel, fRemoteService.ServiceName, fMethodName); 
      if (Parameters != null)
      {      
        foreach(DynamicRequestParameter p in Parameters)
        {
          if ( (p.Direction == ParameterDirection.In) || (p.Direction == ParameterDirection.InOut) )
            msg.Write(p.Name, p.Value, p.DataType, p.StreamingFormat);
        }  
      }
      msg.FinalizeMessage();
      return fRemoteService.Channel.AsyncDispatch(msg, cb, state);       
    }
          
    public void EndMakeRequest(IAsyncResult ar)
    {
      IMessage msg = (ar as IClientAsyncResult).Message;	          
      if (Parameters != null)
      {
        foreach(DynamicRequestParameter p in Parameters)
        {
          if (p.Direction != ParameterDirection.In)
            p.Value = msg.Read(p.Name, p.DataType, p.StreamingFormat);
        }
      }      
    }

    public DynamicRequestParameter ParameterByName(string aName)
    {
      return Parameters.ParameterByName(aName);
    } 
    
    public virtual void UpdateParamsFromRodlOperation(BranoMex.SDK.Rodl.RodlOperation aOperation)      
    {
      Parameters.Clear();
      if (aOperation != null)
      {
        foreach(Rodl.RodlParameter p in aOperation)
        {
          Parameters.Add(p.Name, p.DataType, this.FlagsToDirection(p.ParamFlag));
        }
      }
    }
    
    public void UpdateParamsFromRodl()
    {
      if (fRemoteService == null)
        throw new ROException("RemoteService is not assigned.");
      if (fRemoteService.Channel == null)
        throw new ROException("RemoteService.Channel is not assigned.");
      IRodlAccess acc = fRemoteService.Channel as IRodlAccess;
      if (acc == null)
        throw new ROException("Channel does not Implement IRodlAccess.");
      
      Rodl.RodlLibrary rodl = acc.RetrieveRodl();
      
      if (rodl == null)
        throw new ROException("Could not retrieve RODL.");
        
      BranoMex.SDK.Rodl.RodlService s = rodl.Services.FindEntity(fRemoteService.ServiceName) as BranoMex.SDK.Rodl.RodlService;
            
      if (s == null)
        throw new ROException("Service {0} not found in RODL.", fRemoteService.ServiceName);

      BranoMex.SDK.Rodl.RodlOperation op = s.DefaultInterface.Items.FindEntity(fMethodName) as BranoMex.SDK.Rodl.RodlOperation;       
      if ((op == null) && !(TypeManager.IsNullOrEmpty(s.AncestorName)))
        op = (s.AncestorEntity as BranoMex.SDK.Rodl.RodlService).DefaultInterface.Items.FindEntity(fMethodName) as BranoMex.SDK.Rodl.RodlOperation;
      if (op == null)
        throw new ROException("Method {0} not found in Service {1}.", fMethodName, fRemoteService.ServiceName);
      UpdateParamsFromRodlOperation(op);      
    }  
    #endregion

  #region Properties
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Editor("BranoMex.Common.Designtime.CollectionEditor, BranoMex.DataAbstract.DesignTime, Version=6.0.39.777, Culture=neutral, PublicKeyToken=3df3cad1b7aa5098", typeof(System.Drawing.Design.UITypeEditor))]    
    public DynamicRequestParameterCollection Parameters
    {
      get { return fParameters; }
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    public DynamicRequestParameter ResultParameter
    {
      get { return Parameters.ResultParameter; }
    }

    public RemoteService RemoteService
    {
      get { return fRemoteService; }
      set { fRemoteService = value; }
    }

    [Editor("BranoMex.SDK.Designtime.DynamicRequestMethodNameTypeEditor, BranoMex.DataAbstract.DesignTime, Version=6.0.39.777, Culture=neutral, PublicKeyToken=3df3cad1b7aa5098", typeof(System.Drawing.Design.UITypeEditor))]    
    public string MethodName
    {
      get { return fMethodName; }
      set { fMethodName = value; }
    }
  #endregion

  #endregion    
  }  
    
  public class DynamicRequestParameter : NamedObject 
  {  
    #region Implementation  
    private StreamingFormat GetStreamingFormat()
    {
      switch(fDataTypeName.ToLower()) 
      {
        case "string":
        case "ansistring":
          return StreamingFormat.StringA;
        
        case "widestring":
          return StreamingFormat.StringW;
        
        case "utf8string":
          return StreamingFormat.StringU;
        
        case "variant":
          return StreamingFormat.Variant;
        
        default:
          return StreamingFormat.Native;
      }
    }
    #endregion
    private DynamicRequestParameterCollection fCollection;
    private string fDataTypeName;
    private ParameterDirection fDirection;
    private object fValue;
    public DynamicRequestParameter() {} 

    public DynamicRequestParameter(string aName, string aDataTypeName, ParameterDirection aDirection) 
      : base(aName, (INameChangeNotification)null)
    {
      this.Name = aName;
      fDataTypeName = aDataTypeName;
      fDirection = aDirection;
    }
    
    public DynamicRequestParameter(string aName, string aDataTypeName, ParameterDirection aDirection, object aValue) 
                                    : this(aName, aDataTypeName, aDirection)
    {
      fValue = aValue; 
    }

    public override string ToString()
    {
      return Name + ": " + fDataTypeName;
    }

    [TypeConverter("BranoMex.SDK.Designtime.DynamicRequestDataTypeNameTypeConverter, BranoMex.DataAbstract.DesignTime, Version=6.0.39.777, Culture=neutral, PublicKeyToken=3df3cad1b7aa5098")]
    public string DataTypeName
    {
      get { return fDataTypeName; }
      set { fDataTypeName = value; }
    }
    
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
    public Type DataType
    {
      get { return TypeManager.FindAnyType(DataTypeName); }
    }
    
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
    public StreamingFormat StreamingFormat
    {
      get { return GetStreamingFormat(); }
    }
    
    #region Properties
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    public DynamicRequestParameterCollection Collection
    {
      get { return fCollection; }
      internal set { fCollection = value; }
    }    
    
    public ParameterDirection Direction
    {
      get { return fDirection;  }
      set { fDirection = value; }
    }
    
    public object Value
    {
      get { return fValue;  }
      set { fValue = value;  }
    }
    #endregion  
  }   
}

namespace BranoMex.Common.Pooling
{
  public delegate TItem CreateInstanceEventHandler<TItem>();
  public delegate void ExposeNonAcquiredInstancesDelegate<TItem>(System.Collections.Generic.LinkedList<TItem> anInstances);
  
}
