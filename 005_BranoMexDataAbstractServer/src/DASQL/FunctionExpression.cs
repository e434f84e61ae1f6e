/*
 * Abstract base for function-call expressions that hold one main argument, Value, which subclasses
 * such as COALESCE and DATEPART print first.
 */
namespace BranoMex.DataAbstract.Server.DASQL
{
    public abstract class FunctionExpression : Expression
    {
        private Expression _value;

        public Expression Value
        {
            get { return _value; }
            set { _value = value; }
        }

        protected FunctionExpression()
        {
        }

        protected FunctionExpression(SourcePosition position) : base(position)
        {
        }

        protected FunctionExpression(Tokenizer parser) : base(parser)
        {
        }
    }
}
