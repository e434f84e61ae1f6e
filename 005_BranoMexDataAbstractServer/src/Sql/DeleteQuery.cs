/*
 * Represents a DELETE statement as a tree node and turns it back into SQL text. Reconstruct writes
 * the keyword, then the table name, then an optional WHERE clause, all into the shared
 * OutputOptions buffer.
 */
using System;

namespace BranoMex.DataAbstract.Server.Sql
{
    /// <summary>
    /// A DELETE query is a dml-operation that deletes rows from a named table.
    /// </summary>
    public class DeleteQuery : Query
    {
        #region Methods

        public override void Reconstruct(OutputOptions output)
        {
            output.Append("DELETE FROM ");
            TableName.Reconstruct(output);
            // WhereClause writes its own leading " WHERE ", so no separator is added here. A null
            // Condition leaves an unconditional "DELETE FROM" on the table.
            if (Condition != null)
                Condition.Reconstruct(output);
        }

        #endregion
        #region Properties
        public TableName TableName
        {
            get { return fTableName; }
            set { fTableName = value; }
        }
        public WhereClause Condition
        {
            get { return fCondition; }
            set { fCondition = value; }
        }
        #endregion
        #region Overrides
        public override QueryType Type
        {
            get { return QueryType.Delete; }
        }
        #endregion
        #region Fields
        private TableName fTableName;
        private WhereClause fCondition;
        #endregion
        #region Constructors
        public DeleteQuery()
            : base()
        {
        }
        public DeleteQuery(SourcePosition position)
            : base(position)
        {
        }
        public DeleteQuery(Tokenizer parser)
            : base(parser)
        {
        }
        #endregion
    }

}
