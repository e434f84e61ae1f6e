/*
 * Holds a tested value and two bounds for a SQL BETWEEN test and writes them back as text,
 * optionally negated. All three operands must be set before Reconstruct, which dereferences each
 * one without a null check.
 */
namespace BranoMex.DataAbstract.Server.DASQL
{
    public sealed class BetweenExpression : Expression
    {
        private bool _not;
        private Expression _value;
        private Expression _lower;
        private Expression _upper;

        public bool Not
        {
            get { return _not; }
            set { _not = value; }
        }

        public Expression Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public Expression Lower
        {
            get { return _lower; }
            set { _lower = value; }
        }

        public Expression Upper
        {
            get { return _upper; }
            set { _upper = value; }
        }

        public override void Reconstruct(SqlQueryBuilder builder)
        {
            // NOT goes outside the parentheses, so a negated test prints as "NOT (x BETWEEN 1 AND
            // 5)" rather than with NOT BETWEEN.
            if (_not)
                builder.Append("NOT ");

            builder.Append("(");
            _value.Reconstruct(builder);
            builder.Append(" BETWEEN ");
            _lower.Reconstruct(builder);
            builder.Append(" AND ");
            _upper.Reconstruct(builder);
            builder.Append(")");
        }

        public BetweenExpression()
        {
            
        }

        public BetweenExpression(SourcePosition position) : base(position)
        {
        }

        public BetweenExpression(Tokenizer parser) : base(parser)
        {
        }
    }
}
