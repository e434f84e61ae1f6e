/*
 * Represents an UPDATE statement and rebuilds its SQL text. Reconstruct writes the table, the SET
 * keyword, each assignment separated by commas, and an optional WHERE clause that supplies its own
 * leading space.
 */
using System;
using System.Collections.Generic;

namespace BranoMex.DataAbstract.Server.Sql
{
    /// <summary>
    /// An UPDATE query is a DML operation that changes the values of columns of a table.
    /// </summary>
    public class UpdateQuery : Query
    {
        #region Methods

        public override void Reconstruct(OutputOptions output)
        {
            output.Append("UPDATE ");
            TableName.Reconstruct(output);
            output.Append(" SET ");
            // Each SetClause renders as "column = value", so two entries give "SET a = 1, b = 2".
            // An empty list leaves nothing after "SET ".
            for (int i = 0; i < SetClause.Count; i++)
            {
                if (i > 0)
                    output.Append(", ");
                SetClause[i].Reconstruct(output);
            }
            // A null Condition writes no filter, giving an UPDATE over every row of the table.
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
        /// <summary>
        /// The list starts empty and has no setter, so assignments are added to it in place.
        /// </summary>
        private List<SetClause> fSetClause = new List<SetClause>();
        public List<SetClause> SetClause
        {
            get { return fSetClause; }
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
            get { return QueryType.Update; }
        }
        #endregion
        #region Fields
        private TableName fTableName;
        private WhereClause fCondition;
        #endregion
        #region Constructors
        public UpdateQuery()
            : base()
        {
        }
        public UpdateQuery(SourcePosition position)
            : base(position)
        {
        }
        public UpdateQuery(Tokenizer parser)
            : base(parser)
        {
        }
        #endregion
    }

}
