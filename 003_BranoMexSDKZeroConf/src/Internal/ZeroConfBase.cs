/*
 * Stores a ZeroConfEngine choice for a designer-usable component, exposed through an overridable
 * property.
 */
using System.ComponentModel;

namespace BranoMex.SDK.ZeroConf.Internal {
    public class ZeroConfBase : System.ComponentModel.Component
    {
        protected ZeroConfEngine fEngine;
        /// <summary>
        /// This attribute only informs designers and serializers; it does not set fEngine.
        /// </summary>
        [DefaultValue(ZeroConfEngine.ROZeroConfHub)]
        public virtual ZeroConfEngine Engine
        {
            get
            {
                return this.fEngine;
            }
            set
            {
                this.fEngine = value;
            }
        }
    }
}
