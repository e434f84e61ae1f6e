/*
 * Base for the SQL generators. It captures the connection's database profile and the table's SQL
 * statement once, then provides the identifier quoting that the derived classes use while building
 * statements.
 */
using BranoMex.Common.Collections;
using BranoMex.DataAbstract.Schema;
using BranoMex.SDK.Helpers;

namespace BranoMex.DataAbstract.Server
{
	internal abstract class SqlStatementGenerator
	{
		private readonly DatabaseProfile fDatabaseProfile;
		protected readonly SchemaDataTable fTableSchema;
		protected readonly SchemaSQLStatement fTableStatement;

		protected SqlStatementGenerator(IAbstractConnection connection, SchemaDataTable tableSchema)
		{
			fDatabaseProfile = connection.DatabaseProfile;
			fTableSchema = tableSchema;
			fTableStatement = ServiceSchema.FindSQLStatement(connection, tableSchema);
		}

		protected string QuotedTableName { get { return fDatabaseProfile.QuoteIdentifier(fTableStatement.TargetTable); } }
		protected bool AutoIncSupported { get { return fDatabaseProfile.SupportsAutoIncs; } }

		protected string QuoteFieldName(string name)
		{
			// When a column mapping exists for the name, its SQLOrigin is quoted instead, so the
			// SQL names the source column rather than the schema field.
			var mapping = fTableStatement.ColumnMappings.FindItem(name);
			if (mapping != null)
				return fDatabaseProfile.QuoteIdentifier(mapping.SQLOrigin);
			else
				return fDatabaseProfile.QuoteIdentifier(name);
		}

		protected string ClearFieldName(string name)
		{
			return StringHelpers.ClearIdentifier(name, false);
		}

		public abstract string GenerateSql(SchemaParameterCollection parameters);
	}
}
