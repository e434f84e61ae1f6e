/*
 * A table named in a FROM clause, with an optional alias, a resolved schema table and an owning
 * statement. Reconstruct writes the name, then a space and the alias if one is set, so Orders with
 * alias o gives Orders o.
 */
using System;

namespace BranoMex.DataAbstract.Server.Sql
{
	using BranoMex.DataAbstract.Schema;

	public sealed class TableNameReference : TableReference
	{
		private String tableName;
		private String alias;
		private SchemaDataTable schemaTable;
		private ISqlStatement statement;

		/// <summary>
		/// False when no statement is set, because the null-conditional comparison then fails.
		/// Otherwise it is true only for a select with an empty alias.
		/// </summary>
		public bool IsAliasRequired
		{
			get
			{
				return
					this.statement?.StatementType == Schema.StatementType.ssqlSelectStatement
					&& String.IsNullOrEmpty(this.Alias);
			}
		}

		public TableNameReference(Tokenizer parser, String table) : base(parser)
		{
			tableName = table;
		}

		public override void Reconstruct(OutputOptions output)
		{
			output.Append(tableName);
			if (String.IsNullOrEmpty(Alias))
				return;

			output.Append(" ");
			output.Append(Alias);
		}

		public String TableName
		{
			get { return tableName; }
			private set { tableName = value; }
		}

		public override String Alias
		{
			get { return alias; }
			set { alias = value; }
		}

		public SchemaDataTable SchemaTable
		{
			get { return schemaTable; }
			set { schemaTable = value; }
		}

		public ISqlStatement Statement
		{
			get { return statement; }
			set { statement = value; }
		}
	}
}
