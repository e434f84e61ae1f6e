/*
 * Writes a two-argument COALESCE call: first the Value inherited from FunctionExpression, then
 * ReplacementValue.
 */
namespace BranoMex.DataAbstract.Server.DASQL
{
    public sealed class CoalesceFunctionExpression : FunctionExpression
    {
        private Expression _replacementValue;

        public Expression ReplacementValue
        {
            get { return _replacementValue; }
            set { _replacementValue = value; }
        }

        public override void Reconstruct(SqlQueryBuilder builder)
        {
            var element = this;

            builder.Append("COALESCE(");
            // Both Value and ReplacementValue must be non-null here; for example, Value a with
            // replacement 0 prints "COALESCE(a, 0)".
            element.Value.Reconstruct(builder);
            builder.Append(", ");
            _replacementValue.Reconstruct(builder);
            builder.Append(")");
        }

        public CoalesceFunctionExpression()
        {
            
        }

        public CoalesceFunctionExpression(SourcePosition position) : base(position)
        {
        }

        public CoalesceFunctionExpression(Tokenizer parser) : base(parser)
        {
        }
    }
}
