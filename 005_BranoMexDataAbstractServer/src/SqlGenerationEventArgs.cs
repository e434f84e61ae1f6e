/*
 * Event data describing SQL generated for a change to one schema table. The connection, table
 * schema, change type and update mode are fixed, while SQLStatement starts as the given text and
 * handlers may replace it.
 */
using System;
using BranoMex.DataAbstract;
using BranoMex.DataAbstract.Schema;

namespace BranoMex.DataAbstract.Server
{
	public class SqlGenerationEventArgs : BusinessProcessorEventArgs
	{
		private readonly IAbstractConnection fConnection;
		private readonly SchemaDataTable fDataTableSchema;
		private readonly ChangeType fChangeType;
		private readonly UpdateMode fUpdateMode;
		private string fSQLStatement;

        public SqlGenerationEventArgs(BusinessProcessor businessProcessor, IAbstractConnection connection, SchemaDataTable tableSchema, ChangeType changeType, UpdateMode updateMode, String sql)
			: base (businessProcessor)
		{
			this.fConnection = connection;
			this.fDataTableSchema = tableSchema;
			this.fChangeType = changeType;
			this.fUpdateMode = updateMode;
			this.fSQLStatement = sql;
		}

		public IAbstractConnection Connection
		{
			get
			{
				return fConnection;
			}
		}

		public SchemaDataTable DataTableSchema
		{
			get
			{
				return fDataTableSchema;
			}
		}

		public ChangeType ChangeType
		{
			get
			{
				return fChangeType;
			}
		}

		public UpdateMode UpdateMode
		{
			get
			{
				return fUpdateMode;
			}
		}

		/// <summary>
		/// This is the only settable member; whatever a handler stores here is what later readers
		/// of these arguments get.
		/// </summary>
		public string SQLStatement
		{
			get
			{
				return fSQLStatement;
			}
			set
			{
				fSQLStatement = value;
			}
		}
	}
}
