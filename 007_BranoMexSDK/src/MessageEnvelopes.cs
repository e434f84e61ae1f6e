/*
 * Holds an ordered list of envelope items, filled by wrapping MessageEnvelope values and searched
 * by marker string.
 */
namespace BranoMex.SDK {

	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	
	[Serializable]
	[TypeConverter("BranoMex.SDK.Designtime.MessageEnvelopesConverter, BranoMex.SDK.DesignTime, Version=10.0.0.1623, Culture=neutral, PublicKeyToken=3df3cad1b7aa5098")]
	public class MessageEnvelopes : List<MessageEnvelopeItem> {
		public MessageEnvelopes () {

		}

		/// <summary>
		/// Scans items in list order and returns the first whose EnvelopeMarker equals the key, or
		/// null if none match.
		/// </summary>
		public MessageEnvelopeItem this[string envelopeMarker] {
			get {
				if (this !=  null) {
					foreach (MessageEnvelopeItem item in this) {
						if (item.EnvelopeMarker.Equals(envelopeMarker)) return item;
					} 
				}
				return null;
			}
		}
		
		public void Add(MessageEnvelope envelope) {
			this.Add(new MessageEnvelopeItem(envelope));
		}

		/// <summary>
		/// Wraps the envelope with explicit flags; required is false unless given.
		/// </summary>
		public void Add(MessageEnvelope envelope, Boolean enabled, Boolean required = false) {
			this.Add(new MessageEnvelopeItem(envelope, enabled, required));
		}
	}
}
