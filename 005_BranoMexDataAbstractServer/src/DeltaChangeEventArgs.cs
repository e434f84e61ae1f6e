/*
 * Event data for one delta change that adds settable CanRemove and WasRefreshed flags and an
 * optional IDbCommand to the inherited processor, delta and change.
 */
using System.Data;
using BranoMex.DataAbstract;

namespace BranoMex.DataAbstract.Server
{
	public class DeltaChangeEventArgs : BaseDeltaChangeEventArgs
	{
		private bool fCanRemove;
        /// <summary>
        /// Neither constructor sets WasRefreshed or Command, so they start as false and null.
        /// </summary>
        private bool fWasRefreshed;
		private IDbCommand fCommand;

        public DeltaChangeEventArgs(BusinessProcessor businessProcessor, Delta delta, DeltaChange deltaChange, bool canRemove)
            : base (businessProcessor, delta, deltaChange)
		{
			this.fCanRemove = canRemove;
		}

        /// <summary>
        /// Shorter form: no change, and CanRemove false.
        /// </summary>
        public DeltaChangeEventArgs(BusinessProcessor businessProcessor, Delta delta)
			: this (businessProcessor, delta, null, false)
		{
		}

		public bool CanRemove
		{
			get
			{
				return fCanRemove;
			}
			set
			{
				fCanRemove = value;
			}
		}

        public bool WasRefreshed
        {
            get { return this.fWasRefreshed; }
            set { this.fWasRefreshed = value; }
        }

        public IDbCommand Command
        {
            get { return this.fCommand; }
            set { this.fCommand = value; }
        }
    }
}
