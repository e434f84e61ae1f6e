/*
 * Base event data holding the BusinessProcessor passed to its protected constructor, so only a
 * derived class can create it.
 */
using System;

namespace BranoMex.DataAbstract.Server
{
	public class BusinessProcessorEventArgs : EventArgs
	{
		private readonly BusinessProcessor fBusinessProcessor;

        protected BusinessProcessorEventArgs(BusinessProcessor businessProcessor)
		{
			this.fBusinessProcessor = businessProcessor;
		}

        public BusinessProcessor BusinessProcessor
		{
			get
			{
				return fBusinessProcessor;
			}
		}
	}
}
