/*
 * Wraps a single filter expression and writes it as a WHERE clause. DeleteQuery and UpdateQuery
 * hold it as their Condition.
 */
namespace BranoMex.DataAbstract.Server.Sql
{
    /// <summary>
    /// The where clause is part of a SELECT query.
    /// </summary>
    public sealed class WhereClause : QueryClause
    {
        public override void Reconstruct(OutputOptions output)
        {
            // The leading space lets callers append this right after a table name without a
            // separator of their own. Condition must be non-null.
            output.Append(" WHERE ");
            this.Condition.Reconstruct(output);
        }
        #region Properties
        public Expression Condition
        {
            get { return fCondition; }
            set { fCondition = value; }
        }
        #endregion
        #region Fields
        private Expression fCondition;
        #endregion
        #region Constructors
        public WhereClause()
            : base()
        {
        }
        public WhereClause(SourcePosition position)
            : base(position)
        {
        }
        public WhereClause(Tokenizer parser)
            : base(parser)
        {
        }
        #endregion
    }
}
