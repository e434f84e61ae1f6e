using System.Collections.Generic;

namespace BranoMex.DataAbstract.Server.Sql
{
    /// <summary>
    /// The group by clause is part of a SELECT query, and partitions the rows of the table covered by the query
    /// expression <code>ROW</code>
    /// </summary>
    public sealed class GroupByClause : QueryClause
    {
        /// <summary>
        /// Writes " GROUP BY e1, e2"; an empty Conditions list would leave the keyword with no
        /// expressions.
        /// </summary>
        public override void Reconstruct(OutputOptions output)
        {
            // Alias for this; behaviour is the same as using the members directly.
            GroupByClause clause = this;
            output.Append(" GROUP BY ");
            for (int i = 0; i < clause.Conditions.Count; i++)
            {
                if (i > 0)
                    output.Append(", ");
                clause.Conditions[i].Reconstruct(output);
            }
        }

        #region Properties
        private List<Expression> fConditions = new List<Expression>();
        public List<Expression> Conditions
        {
            get { return fConditions; }
        }
        #endregion
        #region Constructors
        public GroupByClause()
            : base()
        {
        }
        public GroupByClause(SourcePosition position)
            : base(position)
        {
        }
        public GroupByClause(Tokenizer parser)
            : base(parser)
        {
        }
        #endregion

    }
}
