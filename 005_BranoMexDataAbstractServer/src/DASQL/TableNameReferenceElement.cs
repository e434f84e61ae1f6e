/*
 * A table referenced by name, with an optional alias and links to its schema table and owning
 * statement. It prints as the table name followed by the alias, if there is one.
 */
using BranoMex.DataAbstract.Schema;

namespace BranoMex.DataAbstract.Server.DASQL
{
    public sealed class TableNameReferenceElement : TableReferenceElement
    {
        private string _tableName;
        private string _alias;
        private SchemaDataTable _schemaTable;
        private ISqlStatement _statement;

        /// <summary>
        /// True only when a statement is attached, that statement is an AutoSQL statement, and no
        /// alias is set; a null statement gives false.
        /// </summary>
        public bool IsAliasRequired => _statement?.StatementType == StatementType.AutoSQL && string.IsNullOrEmpty(Alias);

        public TableNameReferenceElement(Tokenizer parser, string table)
            : base(parser)
        {
            _tableName = table;
        }

        public string TableName
        {
            get { return _tableName; }
            private set { _tableName = value; }
        }

        public override string Alias
        {
            get { return _alias; }
            set { _alias = value; }
        }

        public SchemaDataTable SchemaTable
        {
            get { return _schemaTable; }
            set { _schemaTable = value; }
        }

        public ISqlStatement Statement
        {
            get { return _statement; }
            set { _statement = value; }
        }

        public override void Reconstruct(SqlQueryBuilder builder)
        {
            builder.Append(_tableName);

            // A null or empty alias prints just the name; table Orders with alias o prints "Orders
            // o", with no AS.
            if (string.IsNullOrEmpty(Alias))
                return;

            builder.Append(" ");
            builder.Append(Alias);
        }
    }
}
