/*
 * Builds one INSERT, UPDATE or DELETE statement for a single change to a schema table, adding each
 * parameter it uses to a collection supplied by the caller. The constructor fixes the change type,
 * delta, update mode and list of logged fields. GenerateSql then checks the target table and
 * builds the WHERE clause first, so the OLD_ key parameters enter the collection before the field
 * parameters. It passes that clause to the UPDATE or DELETE builder. Fields are matched to the
 * delta's old and new values by position: the i-th logged field pairs with the i-th value.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BranoMex.DataAbstract.Schema;

namespace BranoMex.DataAbstract.Server
{
	internal class CommandSqlGenerator : SqlStatementGenerator
	{
		/// <summary>
		/// Placeholders: {0} is the quoted table name, {1} is the column list or the SET
		/// assignments, and {2} is the value list or the WHERE clause. DELETE uses {1} for its
		/// WHERE clause.
		/// </summary>
		private const string TEMPLATE_INSERT = "INSERT INTO {0} (\r\n  {1})\r\nVALUES (\r\n  {2})";
		private const string TEMPLATE_UPDATE = "UPDATE {0} \r\nSET\r\n  {1}\r\nWHERE {2}";
		private const string TEMPLATE_DELETE = "DELETE FROM {0} \r\nWHERE {1}";

		private readonly SchemaColumnMappingCollection fTableMapping;
		private readonly ChangeType fChangeType;
		private readonly DeltaChange fDeltaChange;
		private readonly UpdateMode fUpdateMode;
		private readonly Schema.SchemaField[] fLoggedFields;

		private static bool IsNull(object value)
		{
			return value == null || value == DBNull.Value;
		}

		private static bool AreEqual(object value1, object value2)
		{
			// Byte arrays are compared element by element, because Object.Equals on arrays
			// compares references only. For example, two separate arrays {1,2} and {1,2} count as
			// equal, so an unchanged blob is left out of the UPDATE.
			if (value1 is byte[] && value2 is byte[])
			{
				var a1 = (byte[])value1;
				var a2 = (byte[])value2;

				int len = a1.Length;
				if (len != a2.Length)
					return false;

				if (len == 0)
					return true;

				for (int i = 0; i < len; i++)
				{
					if (a1[i] != a2[i])
						return false;
				}

				return true;
			}

			return Object.Equals(value1, value2);
		}

		private SchemaField[] GetLoggedFields()
		{
			// Without a column mapping the schema's own logged fields are used. With a mapping,
			// the list follows the mapping's order, with one schema field per entry, looked up by
			// its table field name.
			if (fTableMapping == null)
				return fTableSchema.Fields.GetLoggedFields();

			var list = new List<SchemaField>();

			if (fTableMapping != null)
			{
				foreach (var mapping in fTableMapping)
					list.Add(fTableSchema.Fields.get_ItemByName(mapping.TableField));
			}

			return list.ToArray();
		}

		private string GenerateWhereClause(SchemaParameterCollection parameters)
		{
			if (fChangeType == ChangeType.Insert)
				return String.Empty;

			// Key fields are required for UPDATE and DELETE alike, and this check runs before the
			// update mode is examined.
			SchemaField[] pkFields = fTableSchema.Fields.GetPrimaryKeyFields();

			if (pkFields.Length == 0)
				throw new DAException("Cannot perform an UPDATE/DELETE operation. Schema table has no key fields set: {0}", fTableSchema.Name);

			switch (fUpdateMode)
			{
				case UpdateMode.WhereKeyOnly:
				case UpdateMode.WhereChangedAll:
					// Both modes match on key columns only. They compare each key column with a
					// parameter named with the OLD_ prefix plus the field name.
					return GenerateWhereClauseForFieldList(pkFields, "  ({0}=:{1})", false, parameters);
				case UpdateMode.WhereAll:
					// Matches every logged field except Blob and Memo fields. The OR branch lets a
					// null column match a null parameter, which plain SQL equality never does.
					return GenerateWhereClauseForFieldList(fLoggedFields, "  (({0}=:{1}) OR (:{1} IS NULL AND {0} IS NULL))", true, parameters);
				case UpdateMode.WhereUserDefined:
					throw new DAException("Update mode UpdateMode.WhereUserDefined not supported. Please use UpdateMode.WhereKeyOnly or UpdateMode.WhereAll instead");
				default:
					return null;				
			}			
		}

		private string GenerateWhereClauseForFieldList(SchemaField[] fields, string statementTemplate, bool skipBlob, SchemaParameterCollection parameters)
		{
			var sb = new StringBuilder();
			for (int i = 0; i < fields.Length; i++)
			{
				var field = fields[i];
				string name = field.Name;
			    string quotedName = QuoteFieldName(name);
				string oldParamName = SqlGenerator.OldParamPrefix + name;
				string param = ClearFieldName(SqlGenerator.OldParamPrefix + name);

			    if (skipBlob && (fields[i].DataType == DataType.Blob || fields[i].DataType == DataType.Memo))
			        continue;

			    if (sb.Length > 0)
					sb.Append(" AND ");
				sb.AppendLine();
				sb.AppendFormat(statementTemplate, quotedName, param);				

				if (!parameters.Contains(oldParamName))
					parameters.Add(new SchemaParameter(oldParamName, field.DataType, BranoMex.SDK.ParameterDirection.In, field.Size, field.DecimalScale, field.DecimalPrecision, field.BlobType));
			}
			return sb.ToString();
		}

		private string GenerateInsertStatement(SchemaParameterCollection parameters)
		{
			var sbF = new StringBuilder();
			var sbV = new StringBuilder();
			// When the profile supports auto-increments, auto-increment fields are left out of the
			// INSERT entirely.
			var skipAutoInc = AutoIncSupported;

			for (int i = 0; i < fLoggedFields.Length; i++)
			{
				var field = fLoggedFields[i];

				if (field.AutoIncrement && skipAutoInc)
					continue;

				if (field.Calculated || field.ReadOnly || field.ServerCalculated)
					continue;

				if (field.BlobType == BlobType.BlobReference)
					continue;

				// Columns whose new value is null are left out of both the column list and the
				// value list. With no delta, every remaining field is included.
				if (fDeltaChange != null && (IsNull(fDeltaChange.NewValues.get_Values(i))))
					continue;

				string name = field.Name;
				string quotedName = QuoteFieldName(name);
				string param = ClearFieldName(name);				

				if (sbF.Length > 0)
				{
					sbF.AppendLine(",");
					sbF.Append("  ");
				}
				sbF.Append(quotedName);

				if (sbV.Length > 0)
				{
					sbV.AppendLine(",");
					sbV.Append("  ");
				}
				sbV.Append(':');
				sbV.Append(param);

				if (!parameters.Contains(name))
					parameters.Add(new SchemaParameter(name, field.DataType, BranoMex.SDK.ParameterDirection.In, field.Size, field.DecimalScale, field.DecimalPrecision, field.BlobType));
			}

			if (sbF.Length == 0)
				throw new DAException("Fields collection for INSERT command is empty");

			return string.Format(TEMPLATE_INSERT, QuotedTableName, sbF.ToString(), sbV.ToString());
		}

		private string GenerateUpdateStatement(string whereClause, SchemaParameterCollection parameters)
		{
			var sbF = new StringBuilder();

			for (int i = 0; i < fLoggedFields.Length; i++)
			{
				var field = fLoggedFields[i];

				// Auto-increment types are never assigned in an UPDATE, whatever the profile
				// supports. Key fields are assigned only when they log changes.
				if (field.DataType == Schema.DataType.AutoInc || field.DataType == Schema.DataType.LargeAutoInc)
					continue;

				if (field.InPrimaryKey && !field.LogChanges)
					continue;

				if (field.Calculated || field.ReadOnly || field.ServerCalculated)
					continue;

				if (field.BlobType == BlobType.BlobReference)
					continue;

				// Unchanged fields are skipped, so only modified columns appear in SET. A delta
				// with no differences ends in the empty-fields exception below.
				if (fDeltaChange != null && AreEqual(fDeltaChange.NewValues.get_Values(i), fDeltaChange.OldValues.get_Values(i)))
					continue;

				string name = field.Name;
				string quotedName = QuoteFieldName(name);
				string param = ClearFieldName(name);

				if (sbF.Length > 0)
				{
					sbF.AppendLine(",");
					sbF.Append("  ");
				}
				sbF.AppendFormat("{0}=:{1}", quotedName, param);

				if (!parameters.Contains(name))
					parameters.Add(new SchemaParameter(name, field.DataType, BranoMex.SDK.ParameterDirection.In, field.Size, field.DecimalScale, field.DecimalPrecision, field.BlobType));
			}

			if (sbF.Length == 0)
				throw new DAException("Fields collection for UPDATE command is empty");

			return string.Format(TEMPLATE_UPDATE, QuotedTableName, sbF.ToString(), whereClause);
		}

		private string GenerateDeleteStatement(string whereClause)
		{
		    return string.Format(TEMPLATE_DELETE, QuotedTableName, whereClause);
		}
						
		public override string GenerateSql(SchemaParameterCollection parameters)
		{
			if (String.IsNullOrEmpty(fTableStatement.TargetTable))
				throw new DAException("Cannot generate data update SQL. Target table is not set for Schema Table: " + fTableSchema.Name);

			// This is built before the switch, so the key checks and OLD_ parameters apply to
			// UPDATE and DELETE. For INSERT it returns an empty string and adds no parameters.
			string whereClause = GenerateWhereClause(parameters);

			switch (fChangeType)
			{
				case ChangeType.Insert:
					return GenerateInsertStatement(parameters);
				case ChangeType.Update:
					return GenerateUpdateStatement(whereClause, parameters);
				case ChangeType.Delete:
					return GenerateDeleteStatement(whereClause);
				default: return null;
			}
		}


		public CommandSqlGenerator(IAbstractConnection connection, SchemaDataTable tableSchema, SchemaColumnMappingCollection tableMapping, ChangeType changeType, DeltaChange deltaChange, UpdateMode updateMode)
			: base(connection, tableSchema)
		{
			fTableMapping = tableMapping;
			fChangeType = changeType;
			fDeltaChange = deltaChange;
			fUpdateMode = updateMode;
			// This must run after fTableMapping is assigned, because GetLoggedFields reads it.
			// fTableSchema is already set by the base constructor.
			fLoggedFields = GetLoggedFields();
		}
	}
}
