namespace BranoMex.DataAbstract.Server
{
	/// <summary>
	/// Event data for a table schema request, holding the command name and the parameters passed
	/// with it. Both are read-only.
	/// </summary>
	public class DataAbstractServiceGetTableSchemaEventArgs : DataAbstractServiceEventArgs
	{
		#region Private members

		private readonly string dw;
		private readonly DataParameter[] dx;

		#endregion

		#region Constructors

		public DataAbstractServiceGetTableSchemaEventArgs(
			DataAbstractService service,
			string commandName,
			DataParameter[] parameters)
			: base(service)
		{
			this.dw = commandName;
			this.dx = parameters;
		}

		#endregion

		#region Public properties

		public string CommandName { get { return this.dw; } }
		public DataParameter[] ParameterArray { get { return this.dx; } }

		#endregion
	} // branomex.dataabstract.server.DataAbstractServiceGetTableSchemaEventArgs
} // branomex.dataabstract.server
