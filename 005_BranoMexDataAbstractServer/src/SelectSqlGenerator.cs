/*
 * Builds a SELECT statement for a schema table. The constructor settles which fields to read.
 * GenerateSql then joins their quoted names, an optional primary-key WHERE clause and a literal
 * {Where} marker that is left in the text. The key parameters are named by the field alone,
 * without the OLD_ prefix.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BranoMex.Common.Collections;
using BranoMex.DataAbstract.Schema;

namespace BranoMex.DataAbstract.Server
{
	internal class SelectSqlGenerator : SqlStatementGenerator
	{
		private const string SELECT_LONG = "SELECT {0} \r\nFROM {1}\r\nWHERE {2} AND {3}";
		private const string SELECT_SHORT = "SELECT {0} \r\nFROM {1}\r\nWHERE {2}";

		private BranoMex.DataAbstract.Schema.SchemaField[] fSelectFields;
		private readonly bool fAppendWhereWithPrimaryKey;

		private void SetSelectFields(string[] fields, FieldSelection selectionMode)
		{
			// A null name array and an empty one both count as no explicit selection, leaving
			// fSelectFields null so the mode defaults below apply.
			fSelectFields = null;

			if (fields?.Length > 0)
			{				
				var list = new List<BranoMex.DataAbstract.Schema.SchemaField>(fields.Length);
				for (int i = 0; i < fields.Length; i++)
				{
					// The @SourceTable pseudo-name is dropped from the explicit list and never
					// looked up as a schema field.
					if (fields[i] == "@SourceTable")
						continue;
					list.Add(fTableSchema.Fields[fields[i]]);
				}
				fSelectFields = list.ToArray();
			}

			switch (selectionMode)
			{
				case FieldSelection.AllFields:

					// AllFields falls back to every schema field, then removes calculated fields
					// from whichever list is in use. The copy is made only when at least one
					// calculated field exists.
					if (fSelectFields == null)
						fSelectFields = fTableSchema.Fields.GetAllFields();

					bool hasCalculated = false;
					for (int i = 0; i < fSelectFields.Length; i++)
					{
						if (fSelectFields[i].Calculated)
						{
							hasCalculated = true;
							break;
						}
					}

					if (hasCalculated)
					{
						var arrayList = new List<BranoMex.DataAbstract.Schema.SchemaField>(fSelectFields.Length);
						for (int i = 0; i < fSelectFields.Length; i++)
						{
							if (!fSelectFields[i].Calculated)
								arrayList.Add(fSelectFields[i]);
						}

						fSelectFields = arrayList.ToArray();
					}

					break;
				case FieldSelection.LoggedFields:

					if (fSelectFields == null)
						fSelectFields = fTableSchema.Fields.GetLoggedFields();

					break;
				case FieldSelection.ServerRefresh:

					// ServerRefresh uses the schema's server-refreshed fields by default. An
					// explicit list is filtered down to fields marked ServerAutoRefresh: for
					// example, selecting A and B where only B auto-refreshes reads B alone.
					if (fSelectFields == null)
						fSelectFields = fTableSchema.Fields.GetServerRefreshedFields();
					else
					{
						var arrayList = new List<BranoMex.DataAbstract.Schema.SchemaField>(fSelectFields.Length);
						for (int i = 0; i < fSelectFields.Length; i++)
						{
							if (fSelectFields[i].ServerAutoRefresh)
								arrayList.Add(fSelectFields[i]);
						}

						fSelectFields = arrayList.ToArray();
					}

					break;
			}
		}

		private string GenerateFieldList()
		{
			var sb = new StringBuilder(256);
			for (int i = 0; i < fSelectFields.Length; i++)
			{
				// Names are joined by a comma and two spaces, all on a single line.
				if (sb.Length > 0)
					sb.Append(",  ");
			    string fieldName = QuoteFieldName(fSelectFields[i].Name);
				sb.Append(fieldName);
			}
			return sb.ToString();
		}

		private string GenerateWhereClause(SchemaParameterCollection parameters)
		{
			// Without the key option, no WHERE text or parameters are produced, and GenerateSql
			// picks the short template.
			if (!fAppendWhereWithPrimaryKey)
				return String.Empty;

			var sb = new StringBuilder();
			SchemaField[] fields = fTableSchema.Fields.GetPrimaryKeyFields();
			for (int i = 0; i < fields.Length; i++)
			{
				SchemaField field = fields[i];
				string name = field.Name;
				string quotedName = QuoteFieldName(name);
				string param = ClearFieldName(name);

				if (sb.Length > 0)
					sb.Append(" AND ");
				sb.AppendLine();
				sb.AppendFormat("  ({0}=:{1})", quotedName, param);

				if (!parameters.Contains(name))
					parameters.Add(new SchemaParameter(name, field.DataType, BranoMex.SDK.ParameterDirection.In, field.Size, field.DecimalScale, field.DecimalPrecision, field.BlobType));
			}
			return sb.ToString();
		}

		public SelectSqlGenerator(IAbstractConnection connection, BranoMex.DataAbstract.Schema.SchemaDataTable tableSchema, string[] selectedFields, FieldSelection selectionMode, bool appendWhereWithPrimaryKey)
			: base(connection, tableSchema)
		{
			fAppendWhereWithPrimaryKey = appendWhereWithPrimaryKey;
			SetSelectFields(selectedFields, selectionMode);
		}

		public override string GenerateSql(SchemaParameterCollection parameters)
		{
			string selectFields = GenerateFieldList();
			string whereClause = GenerateWhereClause(parameters);

			// {Where} is passed as a format argument, so its braces reach the SQL unchanged. For
			// example, with quoted names the result is SELECT a,  b FROM T WHERE {Where}, or with
			// a key clause WHERE (ID=:ID) AND {Where}.
			if (String.IsNullOrEmpty(whereClause))
				return String.Format(SELECT_SHORT, selectFields, QuotedTableName, "{Where}");

			return String.Format(SELECT_LONG, new object[] { selectFields, QuotedTableName, whereClause, "{Where}" });
		}
	}
}
