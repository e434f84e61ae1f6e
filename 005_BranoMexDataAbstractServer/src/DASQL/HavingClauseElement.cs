/*
 * Wraps the condition of a HAVING clause and writes it with a leading space, so it can follow
 * earlier clause text directly.
 */
namespace BranoMex.DataAbstract.Server.DASQL
{
    public sealed class HavingClauseElement : QueryClauseElement
    {
        private Expression _condition;

        public Expression Condition
        {
            get { return _condition; }
            set { _condition = value; }
        }

        public override void Reconstruct(SqlQueryBuilder builder)
        {
            builder.Append(" HAVING ");

            // Condition must be set; it is dereferenced without a null check.
            _condition.Reconstruct(builder);
        }

        public HavingClauseElement()
        {
            
        }

        public HavingClauseElement(SourcePosition position) : base(position)
        {
        }

        public HavingClauseElement(Tokenizer parser) : base(parser)
        {
        }
    }
}
