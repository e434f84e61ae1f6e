/*
 * Holds what a caller needs to reach one remote service: the channel that dispatches messages, the
 * message object that encodes requests, a flag for cloning that message, and the service name.
 * DynamicRequest checks all of these before it sends a call.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using BranoMex.Common;

namespace BranoMex.SDK
{
  [ToolboxBitmap(typeof(BranoMex.DataAbstract.DesigntimeConsts), "Glyphs.RemoteService.bmp")]
  public class RemoteService : BaseComponent, IRemoteService
  {
    private IClientChannel fChannel = null;
    private IMessage fMessage = null;
    /// <summary>
    /// When true, DynamicRequest clones Message for each call instead of reusing this shared
    /// instance.
    /// </summary>
    private bool fCloneMessage = false;
    private string fServiceName = null;
  
    public RemoteService() {}
    public RemoteService(System.ComponentModel.IContainer aContainer):base(aContainer) {}    
  
    public IClientChannel Channel
    {
      get { return fChannel; }
      set { fChannel = value; }
    }
    
    public IMessage Message
    {
      get { return fMessage;  }
      set { fMessage = value; }
    }
    
    public bool CloneMesage
    {
      get { return fCloneMessage; }
      set { fCloneMessage = value; }
    }
      
    [TypeConverter("BranoMex.SDK.Designtime.RemoteServiceServiceNameTypeConverter, BranoMex.DataAbstract.DesignTime, Version=6.0.39.777, Culture=neutral, PublicKeyToken=3df3cad1b7aa5098")]    
    public string ServiceName
    {
      get { return fServiceName; }
      set { fServiceName = value; }
    }
  }
}
