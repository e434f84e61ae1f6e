namespace BranoMex.SDK
{
  using System;
  using System.IO;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Drawing;

  #if NETFX_CORE
  using BranoMex.SDK.WinRT;
  #endif

  [ToolboxBitmap(typeof(MessageEnvelope), "Glyphs.MessageEnvelope.bmp")]
  public abstract class MessageEnvelope : Component
  {
    private string fEnvelopeMarker;

    private EventHandler<MessageEnvelopeProcessedEventArgs> afterEnvelopeProcessed;
    private EventHandler<MessageEnvelopeProcessedEventArgs> beforeEnvelopeProcessed;

    public abstract string DefaultEnvelopeMarker {get;}

    protected MessageEnvelope(string envelopeMarker)
    {
      this.fEnvelopeMarker = !String.IsNullOrEmpty(envelopeMarker) ? envelopeMarker : this.DefaultEnvelopeMarker;
    }

    protected MessageEnvelope()
      : this(null)
    {
	  //empty
    }

    public string EnvelopeMarker
    {
      get { return this.fEnvelopeMarker; }
      set { this.fEnvelopeMarker = value; }
    }

    public event EventHandler<MessageEnvelopeProcessedEventArgs> AfterEnvelopeProcessed
    {
      add { this.afterEnvelopeProcessed = Delegate.Combine(this.afterEnvelopeProcessed, value) as EventHandler<MessageEnvelopeProcessedEventArgs>; }
      remove { this.afterEnvelopeProcessed = Delegate.Remove(this.afterEnvelopeProcessed, value) as EventHandler<MessageEnvelopeProcessedEventArgs>; }
    }

    public event EventHandler<MessageEnvelopeProcessedEventArgs> BeforeEnvelopeProcessed
    {
      add { this.beforeEnvelopeProcessed = Delegate.Combine(this.beforeEnvelopeProcessed, value) as EventHandler<MessageEnvelopeProcessedEventArgs>; }
      remove { this.beforeEnvelopeProcessed = Delegate.Remove(this.beforeEnvelopeProcessed, value) as EventHandler<MessageEnvelopeProcessedEventArgs>; }
    }

    protected virtual void TriggerBeforeEnvelopeProcessed(Stream stream, MessageEnvelopeAction action)
    {
      if (beforeEnvelopeProcessed == null)
        return;
        
      long LPosition = stream.Position;
      stream.Seek(0, SeekOrigin.Begin);
      beforeEnvelopeProcessed(this, new MessageEnvelopeProcessedEventArgs(this, stream, action));
      stream.Seek(LPosition, SeekOrigin.Begin);
    }

    protected virtual void TriggerAfterEnvelopeProcessed(Stream stream, MessageEnvelopeAction action)
    {
      if (afterEnvelopeProcessed == null)
        return;

      long LPosition = stream.Position;
      stream.Seek(0, SeekOrigin.Begin);
      afterEnvelopeProcessed(this, new MessageEnvelopeProcessedEventArgs(this, stream, action));
      stream.Seek(LPosition, SeekOrigin.Begin);
    }

    protected abstract MemoryStream InternalWrap(Stream source, byte[] header, Guid clientId);


    public Stream Wrap(Message message, Stream stream)
    {
      TriggerBeforeEnvelopeProcessed(stream, MessageEnvelopeAction.Wrap);

      MemoryStream LOutputStream = new MemoryStream(16);
      message.WriteEnvelopeHeader(this, LOutputStream);

      MemoryStream LDest = InternalWrap(stream, BranoMex.SDK.Helpers.StreamHelpers.StreamToBuffer(LOutputStream), message.ClientID);
      TriggerAfterEnvelopeProcessed(LDest, MessageEnvelopeAction.Wrap);

      LDest.Seek(0, SeekOrigin.Begin);
      return LDest;
    }

    protected abstract MemoryStream InternalUnwrap(Stream source);

    public Stream Unwrap(Stream stream)
    {
      TriggerBeforeEnvelopeProcessed(stream, MessageEnvelopeAction.Unwrap);
      MemoryStream LDest = InternalUnwrap(stream);
      TriggerAfterEnvelopeProcessed(LDest, MessageEnvelopeAction.Unwrap);
      LDest.Seek(0, SeekOrigin.Begin);
      return LDest;
    }
  }
}
