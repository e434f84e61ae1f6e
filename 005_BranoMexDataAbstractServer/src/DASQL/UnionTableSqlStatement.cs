/*
 * Builds a derived table that joins several source statements with UNION ALL, each mapped onto one
 * shared list of schema fields. AddSourceTableStatement adds a source and its column mapping as a
 * pair into two parallel lists, so index i of one matches index i of the other. GetDataSource
 * renders one SELECT per source, aliasing each mapped column to its schema field name and adding
 * an @SourceTable column that holds the source's position.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;

using BranoMex.DataAbstract.Schema;

namespace BranoMex.DataAbstract.Server.DASQL
{
	internal class UnionTableSqlStatement : ISqlStatement
	{
		private SchemaFieldCollection _unionFields;
		private readonly string _tableName;
		private readonly List<ISqlStatement> _sourceStatements;
		private readonly List<SchemaColumnMappingCollection> _sourceMappings;

		[IndexerName("DbFieldName")]
		public string this[string schemaFieldName]
		{
			// Union columns are already aliased to schema field names, so the field name is also
			// the database name.
			get { return schemaFieldName; }
		}

		public UnionTableSqlStatement(string name, SchemaFieldCollection fields)
		{
			this._tableName = name;
			this._unionFields = fields;
			this._sourceStatements = new List<ISqlStatement>(8);
			this._sourceMappings = new List<SchemaColumnMappingCollection>(8);
		}

		public StatementType StatementType
		{
			// Reported as SQL because the data source is a parenthesized query, not a table.
			get { return StatementType.SQL; }
		}

		public string DbTableName
		{
			get { return this._tableName; }
		}

		public string GetDataSource(Func<string, string> quoteIdentifier)
		{
			var result = new StringBuilder(200);
			// With no sources added, the result is an empty pair of parentheses.
			result.AppendLine("(");
			for (int i = 0; i < this._sourceStatements.Count; i++)
			{
				if (i > 0)
				{
					result.AppendLine("UNION ALL");
				}

				var sourceStatement = this._sourceStatements[i];
				var columnMapping = this._sourceMappings[i];

				/* SELECT */

				result.AppendLine("SELECT");
				if (this._unionFields != null)
				{
					foreach (var field in this._unionFields)
					{
						// @SourceTable is written separately after the loop, which also means the
						// trailing ", " of the last field is followed by a column.
						if (field.Name == "@SourceTable")
						{
							continue;
						}

						// The schema field maps to a column through this source's mapping, and the
						// source statement then maps that to its own database column name.
						var column = columnMapping.FindItem(field.Name).SQLOrigin;
						result.Append("  ");
						result.Append(quoteIdentifier(sourceStatement[column]));
						result.Append(" AS ");
						result.Append(quoteIdentifier(field.Name));
						result.Append(", ");
					}
				}

				// "@SourceTable" special table
				result.Append("  ");
				// The source's zero-based position; e.g. rows from the second source get 1.
				result.Append(i);
				result.Append(" AS ");
				result.AppendLine(quoteIdentifier("@SourceTable"));

				// "FROM"
				result.Append("FROM ");
				// A query as data source needs an alias on most databases.
				result.AppendLine(sourceStatement.GetDataSource(quoteIdentifier) + " " + quoteIdentifier("@Source" + i));
			}

			result.Append(')');

			return result.ToString();
		}

		public void AddSourceTableStatement(ISqlStatement statement, SchemaColumnMappingCollection columnMapping)
		{
			// Call order sets the @SourceTable number each source receives.
			this._sourceStatements.Add(statement);
			this._sourceMappings.Add(columnMapping);
		}
	}
}
