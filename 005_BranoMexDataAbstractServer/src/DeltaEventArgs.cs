/*
 * Event data pairing a business processor with a Delta; the delta reference is fixed at
 * construction.
 */
using BranoMex.DataAbstract;

namespace BranoMex.DataAbstract.Server
{
	public class DeltaEventArgs : BusinessProcessorEventArgs
	{
		private readonly Delta fDelta;

        public DeltaEventArgs(BusinessProcessor businessProcessor, Delta delta)
			: base (businessProcessor)
		{
			this.fDelta = delta;
		}

		public Delta Delta
		{
			get
			{
				return fDelta;
			}
		}
	}
}
