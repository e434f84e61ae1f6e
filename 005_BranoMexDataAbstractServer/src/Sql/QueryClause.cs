namespace BranoMex.DataAbstract.Server.Sql
{
    /// <summary>
    /// A QueryClause is part of a SELECT query.
    /// </summary>
    public abstract class QueryClause : ParsedElement
    {
        /// <summary>
        /// Shared base for the optional clauses that hang off a SELECT.
        /// </summary>
        protected QueryClause()
            : base()
        {
        }
        protected QueryClause(SourcePosition position)
            : base(position)
        {
        }
        protected QueryClause(Tokenizer parser)
            : base(parser)
        {
        }
    }
}
