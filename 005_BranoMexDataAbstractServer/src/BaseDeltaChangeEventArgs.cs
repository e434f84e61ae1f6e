/*
 * Abstract event data that adds one DeltaChange, given at construction and replaceable through its
 * setter, to the business processor and delta it inherits.
 */
using BranoMex.DataAbstract;

namespace BranoMex.DataAbstract.Server
{
    public abstract class BaseDeltaChangeEventArgs : DeltaEventArgs
    {
        private DeltaChange fDeltaChange;

        protected BaseDeltaChangeEventArgs(BusinessProcessor businessProcessor, Delta delta, DeltaChange deltaChange)
            : base(businessProcessor, delta)
        {
            this.fDeltaChange = deltaChange;
        }

        public DeltaChange DeltaChange
        {
            get { return this.fDeltaChange; }
            set { this.fDeltaChange = value; }
        }
    }
}
