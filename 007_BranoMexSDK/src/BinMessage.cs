namespace BranoMex.SDK
{
  using System;
  using System.ComponentModel;
  using System.IO;
  using System.Text;
  using System.Drawing;
  using BranoMex.SDK.Types;
  using BranoMex.SDK.Exceptions;
  using BranoMex.SDK.Helpers;
  using System.Diagnostics;

  #if NETFX_CORE
  using BranoMex.SDK.WinRT;
  #endif
  

  [MessageAttribute("bin")]
  [ToolboxBitmap(typeof(Message), "Glyphs.BinMessage.bmp")]
  public class BinMessage : Message
  {
    private BinHeader         fBinHeader;
    private bool              fUseCompression;
    private int               fMinSizeForCompression;
    private const int MAX_BINMESSAGE_SIZE = 5 * 1024 * 1024;
    private int               fMaxMessageSize;
    private int               fMaxDecompressedMessageSize;
    private bool              fEnforceMaxMessageSize;
    private Encoding          fDefaultStringEncoding;
    

    public BinMessage()
    {
      this.fBinHeader = new BinHeader();
      this.fUseCompression = true;
      this.fMinSizeForCompression = 4096;
      this.fMaxMessageSize = MAX_BINMESSAGE_SIZE; // 5MB should be enough :-)
      this.fMaxDecompressedMessageSize = MAX_BINMESSAGE_SIZE; // 5MB should be enough :-)
      this.fEnforceMaxMessageSize = true;
      this.fDefaultStringEncoding = BinHelpers.DefaultStringEncoding;
    }

    public override void InitializeMessage(IChannel channel, string libraryName, string interfaceName, string messageName, MessageType messageType)
    {
      base.InitializeMessage(channel, libraryName, interfaceName, messageName, messageType);
      fBinHeader = new BinHeader(messageType);
      InitializeSerializer();
      MessageName = messageName;
      InterfaceName = interfaceName;
      if (messageType == MessageType.QueryServiceInfo)
        this._serializer.WriteAnsiString(null, InterfaceName);
      else
      {
        this._serializer.WriteAnsiString(null, InterfaceName);
        this._serializer.WriteAnsiString(null, MessageName);
      }
    }

    public override void InitializeExceptionMessage(IChannel channel, string libraryName, string interfaceName, string messageName, Exception exception)
    {
      base.InitializeExceptionMessage(channel, libraryName, interfaceName, messageName, exception);
      fBinHeader = new BinHeader(MessageType.Exception);
      InitializeSerializer();      
      WriteException(exception);
    }

    public override void InitializeEventMessage(IChannel channel, string libraryName, string interfaceName, string messageName)
    {
      base.InitializeEventMessage(channel, libraryName, interfaceName, messageName);
      fBinHeader = new BinHeader(MessageType.Event);
      InitializeSerializer();      
      MessageName = messageName;
      InterfaceName = interfaceName;
      this._serializer.WriteAnsiString(null, InterfaceName);
      this._serializer.WriteAnsiString(null, MessageName);
    }

    public override void InitializeMessageEx(IChannel channel, MessageType messageType)
    {
      base.InitializeMessageEx(channel, messageType);
      fBinHeader = new BinHeader(messageType);
      InitializeSerializer();   
    }

    public override void Clear()
    {
      _serializer = null;
      MessageName = "";
      InterfaceName = "";
    }

    public override IMessage Clone()
    {
      BinMessage LResult = new BinMessage();
      LResult.CloneFrom(this);
      return LResult;
    }

    protected override void CloneFrom(Message message)
    {
      base.CloneFrom(message);
      BinMessage LMessage = (BinMessage)message;
      this.fUseCompression = LMessage.fUseCompression;
      this.fMaxMessageSize = LMessage.fMaxMessageSize;
      this.fMinSizeForCompression = LMessage.fMinSizeForCompression;
      this.fEnforceMaxMessageSize = LMessage.fEnforceMaxMessageSize;
      this.fMaxDecompressedMessageSize = LMessage.fMaxDecompressedMessageSize;
      this.fDefaultStringEncoding = LMessage.fDefaultStringEncoding;
    }

    protected override void InitializeSerializer()
    {
      _serializer = new BinSerializer(this.fDefaultStringEncoding, this.fMaxMessageSize, this.fEnforceMaxMessageSize, this.MaxStringSize);
    }
        
    protected override void InternalWriteToStream(Stream stream)
    {
      WriteToStream(fBinHeader.MessageType, stream);
    }

    public void WriteToStream(MessageType messageType, Stream stream)
    {
      fBinHeader.MessageType = messageType; 
      this.fBinHeader.Compressed = this.fUseCompression && (((BinSerializer)_serializer).Stream.Length >= this.fMinSizeForCompression);
      fBinHeader.ClientID = ClientID;
      fBinHeader.WriteToStream(stream);
      if (fBinHeader.Compressed)
        ((BinSerializer)_serializer).WriteToCompressedStream(stream);
      else
        _serializer.WriteToStream(stream);
    }

    protected override void InternalReadFromStream(Stream stream)
    {
      this.fBinHeader = new BinHeader();      
      this.fBinHeader.ReadFromStream(stream);
      InitializeSerializer();
      this.MessageType = this.fBinHeader.MessageType;
      BinSerializer LBinSerializer = (BinSerializer)_serializer;
      if (this.fBinHeader.Compressed)
        LBinSerializer.ReadFromCompressedStream(stream, Math.Max(this.fMaxDecompressedMessageSize, this.fMaxMessageSize), this.fEnforceMaxMessageSize);
      else
        LBinSerializer.ReadFromStream(stream);

      switch(this.fBinHeader.MessageType)
      {
        case MessageType.Message:
        case MessageType.Request:
        case MessageType.Event:
          this.ClientID = this.fBinHeader.ClientID;
          this.InterfaceName = LBinSerializer.ReadAnsiString(null);
          this.MessageName = LBinSerializer.ReadAnsiString(null);
          break;
        case MessageType.Response:
          this.InterfaceName = LBinSerializer.ReadAnsiString(null);
          this.MessageName = LBinSerializer.ReadAnsiString(null);
          break;

        case MessageType.QueryServiceInfoResult:
          this.InterfaceName = LBinSerializer.ReadAnsiString(null);
          break;

        case MessageType.Exception:
          this.ClientID = this.fBinHeader.ClientID;
          this.ProcessException();
          break;
        
        case MessageType.QueryServiceInfo:
        case MessageType.Poll:
          this.ClientID = this.fBinHeader.ClientID;
          break;

        case MessageType.PollResponse:
          break;
        
        default:
          throw new InvalidMessageTypeException(String.Format("Unsupported message type '{0}'.", this.fBinHeader.MessageType.ToString()));
      }
    }

    public override void WriteException(Exception exception)
    {
      _serializer.WriteAnsiString(null, TypeHelpers.GetTypeName(exception.GetType()));
      _serializer.WriteUtf8String(null, GetExceptionMessage(exception));

      long save = ((BinSerializer)this._serializer).Stream.Position;
      ServerException LException = null;
      LException = exception as ServerException;

      if (LException != null)
      {
        try
        {
          _serializer.WriteObjectData(LException);
        }
        catch (Exception)
        {
          (this._serializer as BinSerializer).Stream.Seek(save, SeekOrigin.Begin);
          ServerException LNewException = new ServerException(LException.Message, LException.FromServer);
          LNewException.ServerStackTrace = LException.ServerStackTrace;
          _serializer.WriteObjectData(LNewException);
        }
      }
      if (!(exception is SessionNotFoundException) && (exception.StackTrace != null))
        _serializer.WriteUtf8String(null, exception.StackTrace);
    }

    public override Exception ReadException()
    {
      string LExceptionType = _serializer.ReadAnsiString(null); //X type
      string LExceptionMessage = _serializer.ReadUtf8String(null); //X message
      
      Exception LResult = CreateException(LExceptionType, LExceptionMessage);

      String stackTrace = (this._serializer as BinSerializer).TryReadUtf8String();
      if (stackTrace != null)
      {
        if (LResult as ServerException != null)
            ((ServerException)LResult).ServerStackTrace = stackTrace;        
        LResult.Source = stackTrace;
      }
      
      return LResult;
    }

    [Category("Message")]
    public override string DefaultDispatcherName 
    { 
      get{return "bin";} 
    }

    [DefaultValue(true)]
    [Category("Message")]
    public bool UseCompression
    { 
      get { return this.fUseCompression; }
      set { this.fUseCompression = value; }
    }

    [Category("Message")]
    [DefaultValue(4096)]
    public int MinSizeForCompression
    {
      get { return this.fMinSizeForCompression; }
      set { this.fMinSizeForCompression = value; }
    }

    [Category("Message")]
    public int MessageVersion
    { 
      get { return fBinHeader.MessageVersion; } 
    }

    [Category("Security")]
    [DefaultValue(MAX_BINMESSAGE_SIZE)]
    public int MaxMessageSize
    {
      get { return this.fMaxMessageSize; }
      set { this.fMaxMessageSize = value; }
    }

    [Category("Security")]
    [DefaultValue(MAX_BINMESSAGE_SIZE)]
    public int MaxDecompressedMessageSize
    {
      get { return this.fMaxDecompressedMessageSize; }
      set { this.fMaxDecompressedMessageSize = value; }
    }

    [Category("Security")]
    [DefaultValue(true)]
    public bool EnforceMaxMessageSize
    {
      get { return this.fEnforceMaxMessageSize; }
      set { this.fEnforceMaxMessageSize = value; }
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    public Encoding DefaultStringEncoding
    {
      get { return this.fDefaultStringEncoding; }
      set { this.fDefaultStringEncoding = value; }
    }

    public override string ContentType
    {
      get { return "application/octet-stream"; }
    }

    public override bool Validate(string content)
    {
      if (content.Length <2)
        return false;
      return content[0] == 'R' && content[1] == 'O';
    }
  }
}
