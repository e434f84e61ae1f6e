/*
 * Wraps the filter condition of a WHERE clause and writes it with a leading space, so it can
 * follow earlier clause text directly.
 */
namespace BranoMex.DataAbstract.Server.DASQL
{
    public sealed class WhereClauseElement : QueryClauseElement 
    {
        private Expression _condition;

        public Expression Condition
        {
            get { return _condition; }
            set { _condition = value; }
        }

        public override void Reconstruct(SqlQueryBuilder builder)
        {
            builder.Append(" WHERE ");

            // Condition must be set before Reconstruct, because it is dereferenced without a null
            // check.
            _condition.Reconstruct(builder);
        }

        public WhereClauseElement()
        {
            
        }

        public WhereClauseElement(SourcePosition position) : base(position)
        {
        }

        public WhereClauseElement(Tokenizer parser) : base(parser)
        {
        }
    }
}
