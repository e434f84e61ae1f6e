/*
 * Event data naming a data table requested through a local service. Handlers respond by setting
 * SchemaDataTable.
 */
using System;
using BranoMex.DataAbstract.Schema;

namespace BranoMex.DataAbstract.Server
{
	public class HttpSchemaDataTableRequestEventArgs : System.EventArgs
	{
		private readonly IDataAbstractLocalServiceAccess fService;
		private readonly string fDataTableName;
		private SchemaDataTable fSchemaDataTable;

        public HttpSchemaDataTableRequestEventArgs(IDataAbstractLocalServiceAccess service, string tableName)
		{
			this.fService = service;
			this.fDataTableName = tableName;
			// SchemaDataTable stays null if no handler supplies a table schema.
			this.fSchemaDataTable = null;
		}

		public IDataAbstractLocalServiceAccess Service
		{
			get { return this.fService; }
		}

		public string DataTableName
		{
			get { return this.fDataTableName; }
		}

		public SchemaDataTable SchemaDataTable
		{
			get { return this.fSchemaDataTable; }
			set { this.fSchemaDataTable = value; }
		}
	}
}
