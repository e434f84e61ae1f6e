/*
 * Event data pairing a command name with its IDbCommand; handlers can replace the command object
 * or the name, while the business processor stays fixed.
 */
using System.Data;

namespace BranoMex.DataAbstract.Server
{
	public class ExecuteCommandArgs : BusinessProcessorEventArgs
	{
        private IDbCommand fCommand;
		private string fCommandName;

        /// <summary>
        /// The name comes before the command in the parameter list.
        /// </summary>
        public ExecuteCommandArgs(BusinessProcessor businessProcessor, string commandName, IDbCommand command)
            : base (businessProcessor)
		{
			this.fCommand = command;
			this.fCommandName = commandName;
		}

		public IDbCommand Command
		{
            get
            {
                return this.fCommand;
            }
            set
            {
                this.fCommand = value;
            }
		}

		public string CommandName
		{
			get
			{
				return this.fCommandName;
			} 
			set
			{
				this.fCommandName = value;
			}
		}
	}
}
