/*
 * Event data that exposes the IDbCommand it was built with; the property is read-only, but
 * handlers can still change the command object itself.
 */
using System;
using System.Data;

namespace BranoMex.DataAbstract.Schema
{
	public class BeforeExecutingGetDataReaderEventArgs : EventArgs
	{
		private readonly IDbCommand fCommand;

		public BeforeExecutingGetDataReaderEventArgs(IDbCommand command)
		{
			this.fCommand = command;
		}

		public IDbCommand Command
		{
			get
			{
				return fCommand;
			}
		}
	}
}
