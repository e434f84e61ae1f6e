namespace BranoMex.DataAbstract.Server.Sql
{
    /// <summary>
    /// The having clause is part of a SELECT query.
    ///
    /// It specifies a searching condition.  This condition must evaluate to true for any row of the result table
    /// to selected.  Concrently, only rows for which the condition evaluates to true are including in the result.
    /// </summary>
    public sealed class HavingClause : QueryClause
    {
        /// <summary>
        /// Like WHERE, supplies its own leading " HAVING " so Select can append it directly;
        /// Condition must be set.
        /// </summary>
        public override void Reconstruct(OutputOptions output)
        {
            output.Append(" HAVING ");
            Condition.Reconstruct(output);
        }

        #region Properties
        private Expression fCondition;
        public Expression Condition
        {
            get { return fCondition; }
            set { fCondition = value; }
        }
        #endregion
        #region Constructors
        public HavingClause()
            : base()
        {
        }
        public HavingClause(SourcePosition position)
            : base(position)
        {
        }
        public HavingClause(Tokenizer parser)
            : base(parser)
        {
        }
        #endregion
    }
}
