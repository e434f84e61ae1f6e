/*
 * Wraps a schema SQL statement so it can serve as a query data source, either as one quoted table
 * name or as a raw SQL query, and maps schema field names to database column names through the
 * statement's column mappings.
 */
using System;
using System.Runtime.CompilerServices;

using BranoMex.DataAbstract.Schema;

namespace BranoMex.DataAbstract.Server.DASQL
{
	internal class PlainTableSqlStatement : ISqlStatement
	{
		private readonly SchemaSQLStatement _statement;

		[IndexerName("DbFieldName")]
		public string this[string schemaFieldName]
		{
			// Returns null when no mapping exists for the field, because of the null-conditional
			// access.
			get { return this._statement.ColumnMappings.FindItem(schemaFieldName)?.SQLOrigin; }
		}

		public PlainTableSqlStatement(SchemaSQLStatement statement)
		{
			this._statement = statement;
		}

		public StatementType StatementType
		{
			get { return this._statement.StatementType; }
		}

		public string DbTableName
		{
			get { return this._statement.TargetTable; }
		}

		public string GetDataSource(Func<string, string> quoteIdentifier)
		{
			switch (_statement.StatementType)
			{
				case StatementType.AutoSQL:
					return quoteIdentifier(DbTableName);

				case StatementType.SQL:
					// Raw SQL is put in parentheses so it can stand after FROM as a derived table;
					// any alias is appended by the caller.
					return " (" + this._statement.SQL + " )";

				default:
					// Any other statement type cannot be used as a data source.
					throw new DASchemaException("Incompatible Statement type {0} is used for table {1}", this._statement.StatementType, DbTableName);
			}
		}
	}
}
