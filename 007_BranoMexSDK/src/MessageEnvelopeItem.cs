/*
 * Pairs a message envelope with enabled and required flags, and reports both flags as false
 * whenever no envelope is assigned.
 */
namespace BranoMex.SDK
{
  using System;
  using System.ComponentModel;
  using System.ComponentModel.Design;
  using System.ComponentModel.Design.Serialization;
  using System.Windows.Forms;
  
  [Serializable]
  [DesignerSerializer("BranoMex.SDK.Designtime.MessageEnvelopeItemSerializer, BranoMex.SDK.DesignTime, Version=10.0.0.1623, Culture=neutral, PublicKeyToken=3df3cad1b7aa5098", typeof(CodeDomSerializer))]
  public class MessageEnvelopeItem
  {
    private bool fEnabled;
    private bool fRequired;
    private MessageEnvelope fEnvelope;

    /// <summary>
    /// Enabled is stored as true here, but it reads as false until an envelope is assigned.
    /// </summary>
    public MessageEnvelopeItem() : this(null, true)
    {
      //empty
    }

    public MessageEnvelopeItem(MessageEnvelope envelope) : this(envelope, true, false)
    {
      //empty
    }

    public MessageEnvelopeItem(MessageEnvelope envelope, bool enabled, bool required = false)
    {
      this.fEnvelope = envelope;
      this.Enabled = enabled;
      this.Required = required;
    }

    [DefaultValue(true)]
    public bool Enabled
    {
      // The stored flag stays set while the envelope is null, so assigning an envelope later makes
      // an earlier true value take effect again.
      get { return this.fEnabled && this.fEnvelope != null; }
      set { this.fEnabled = value; }
    }

    [DefaultValue(false)]
    public bool Required
    {
      get { return this.fRequired && this.fEnvelope != null; }
      set { this.fRequired = value; }
    }

    [RefreshProperties(RefreshProperties.Repaint)]
    public MessageEnvelope Envelope
    {
      get { return this.fEnvelope; }
      set { fEnvelope = value; }
    }

    public string EnvelopeMarker
    {
      // Reads through ToString, so it shows the envelope's current marker or "[Unassigned]" when
      // no envelope is set.
      get { return this.ToString(); }
    }

    public override string ToString()
    {
      return this.fEnvelope != null ? fEnvelope.EnvelopeMarker : "[Unassigned]";
    }
  }
}
