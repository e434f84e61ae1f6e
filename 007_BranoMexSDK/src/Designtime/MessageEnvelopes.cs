/*
 * Supports editing and persisting envelope collections in a designer. The editor checks that the
 * edited value is a MessageEnvelopes before handing it to the standard collection editor. The
 * converter shows a short count as the property's text. The item serializer writes each item as a
 * constructor call in generated code. In that call the envelope is a field of the designed class
 * named after its site, and the enabled flag is passed only when it is false.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.ComponentModel.Design;
using System.CodeDom;
using BranoMex.SDK.Rodl;

namespace BranoMex.SDK.Designtime
{
    public class MessageEnvelopeEditor : CollectionEditor
    {
        public MessageEnvelopeEditor(Type type) : base(type) {}

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // Any other value, including null, is rejected with an exception before the base
            // editor opens.
            if (!(value is MessageEnvelopes))
                throw new Exception("This editor can edit MessageEnvelopes only");

            return base.EditValue(context, provider, value);
        }

        protected override CollectionEditor.CollectionForm CreateCollectionForm()
        {
            return base.CreateCollectionForm();
        }
    }

    internal class MessageEnvelopesConverter : TypeConverter
    {
        public MessageEnvelopesConverter()
        { }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type type)
        {
            return base.CanConvertFrom (context, type);
        }
        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo info, object value)
        {
            return base.ConvertFrom (context, info, value);
        }
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destType)
        {
            // Only string output for a MessageEnvelopes is handled here; other values and target
            // types go to the base converter. Example: a collection of 3 gives "(3 envelopes)",
            // while one and zero items get their own wording.
            if (destType == typeof(string) && value is MessageEnvelopes)
            {
                MessageEnvelopes envs = (MessageEnvelopes)value;
                if (envs.Count == 0)
                    return "(no envelopes)";
                if (envs.Count == 1)
                    return "(1 envelope)";
                return String.Format("({0} envelopes)", envs.Count);
            }
            return base.ConvertTo (context, culture, value, destType);
        }
    }

    public class MessageEnvelopeItemSerializer : CodeDomSerializer
    {
        public MessageEnvelopeItemSerializer()
        { }

        public override object Serialize(IDesignerSerializationManager manager, object value)
        {
            MessageEnvelopeItem item = (MessageEnvelopeItem)value;
            CodeExpression targetEnvelope;
            // An envelope without a site has no field name in the designed class, so it is written
            // as null, the same as a missing envelope.
            if (item.Envelope != null)
            {
                if (item.Envelope.Site != null)
                    targetEnvelope = new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), item.Envelope.Site.Name);
                else
                    targetEnvelope = new CodePrimitiveExpression(null);
            }
            else 
                targetEnvelope = new CodePrimitiveExpression(null);

            // Enabled items use the one-argument constructor, so the flag appears in generated
            // code only for disabled items.
            if (!item.Enabled)
                return new CodeObjectCreateExpression(
                    typeof(MessageEnvelopeItem),
                    targetEnvelope,
                    new CodePrimitiveExpression(item.Enabled));
            else
                return new CodeObjectCreateExpression(
                    typeof(MessageEnvelopeItem),           
                    targetEnvelope);
        }

        public override object Deserialize(IDesignerSerializationManager manager, object codeObject)
        {
            return null;
        }
    }

}
