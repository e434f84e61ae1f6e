/*
 * Delta-change event data that also carries the exception raised and a CanContinue flag, both
 * settable by handlers.
 */
using System;
using BranoMex.DataAbstract;

namespace BranoMex.DataAbstract.Server
{
	public class DeltaChangeErrorEventArgs : BaseDeltaChangeEventArgs
	{
		private bool fCanContinue;
		private Exception fException;

        public DeltaChangeErrorEventArgs(BusinessProcessor businessProcessor, Delta delta, DeltaChange deltaChange, System.Exception exception, bool canContinue)
            : base(businessProcessor, delta, deltaChange)
		{
			this.fCanContinue = canContinue;
			this.fException = exception;
		 }

        /// <summary>
        /// Shorter form: DeltaChange and Exception start null and CanContinue starts false, and a
        /// handler or caller can set them afterwards.
        /// </summary>
        public DeltaChangeErrorEventArgs(BusinessProcessor businessProcessor, Delta delta)
            : this(businessProcessor, delta, null, null, false)
		{
		 }

		public bool CanContinue
		{
			get
			{
				return fCanContinue;
			}
			set
			{
				fCanContinue = value;
			}
		}

		public Exception Exception
		{
			get
			{
				return fException;
			}
			set
			{
				fException = value;
			}
		}
	}
}
