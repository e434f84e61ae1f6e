/*
 * Event data for a table schema request made through a named command, carrying the command name
 * and its parameters alongside the service held by the base event args.
 */
namespace BranoMex.DataAbstract.Server
{
	public class DataAbstractServiceGetTableSchemaEventArgs : DataAbstractServiceEventArgs
	{
		#region Private members

		private readonly string fCommandName;
		private readonly DataParameter[] fParameterArray;

		#endregion

		#region Constructors

		public DataAbstractServiceGetTableSchemaEventArgs(
			DataAbstractService service,
			string commandName,
			DataParameter[] parameters)
			: base(service)
		{
			this.fCommandName = commandName;
			// The parameter array is held by reference and can only be read through
			// ParameterArray; neither value can be replaced after construction.
			this.fParameterArray = parameters;
		}

		#endregion

		#region Public properties

		public string CommandName { get { return this.fCommandName; } }
		public DataParameter[] ParameterArray { get { return this.fParameterArray; } }

		#endregion
	} // branomex.dataabstract.server.DataAbstractServiceGetTableSchemaEventArgs
} // branomex.dataabstract.server
