/*
 * One WHEN ... THEN branch of a CASE expression, written as "WHEN (condition) THEN value";
 * CaseConditionalExpression prints a list of these.
 */
namespace BranoMex.DataAbstract.Server.DASQL
{
    public class ConditionalExpression : Expression
    {
        private Expression _condition;
        private Expression _value;

        public Expression Condition
        {
            get { return _condition; }
            set { _condition = value; }
        }

        public Expression Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public override void Reconstruct(SqlQueryBuilder builder)
        {
            builder.Append("WHEN (");
            // The null-conditional calls let a branch with a missing part still print, giving for
            // example "WHEN () THEN ".
            _condition?.Reconstruct(builder);
            builder.Append(") THEN ");
            _value?.Reconstruct(builder);
        }

        public ConditionalExpression()
        {
            
        }

        public ConditionalExpression(SourcePosition position) : base(position)
        {
        }

        public ConditionalExpression(Tokenizer parser) : base(parser)
        {
        }
    }
}
