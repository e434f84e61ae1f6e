/*
 * Public entry points that give each request a fresh parameter collection, build a SELECT or
 * change generator for the table, and return its SQL along with the parameters it registered.
 */
using BranoMex.DataAbstract.Schema;

namespace BranoMex.DataAbstract.Server
{
	public static class SqlGenerator
	{
		/// <summary>
		/// Prefix that sets the WHERE-clause parameter names of UPDATE and DELETE apart from the
		/// plain field-name parameters.
		/// </summary>
		public const string OldParamPrefix = "OLD_";

		public static string GenerateSelectSQL(IAbstractConnection connection, SchemaDataTable tableSchema, string[] fields, FieldSelection fieldSelection, bool includePkWhere, out SchemaParameterCollection parameters)
		{
			parameters = new Schema.SchemaParameterCollection();
			return new SelectSqlGenerator(connection, tableSchema, fields, fieldSelection, includePkWhere).GenerateSql(parameters);
		}

		public static string GenerateCommandSQL(IAbstractConnection connection, SchemaDataTable tableSchema, ChangeType changeType, DeltaChange change, UpdateMode updateMode, SchemaColumnMappingCollection tableMapping, out SchemaParameterCollection parameters)
		{
			parameters = new Schema.SchemaParameterCollection();
			return new CommandSqlGenerator(connection, tableSchema, tableMapping, changeType, change, updateMode).GenerateSql(parameters);
		}
	}
}
