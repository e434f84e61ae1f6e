/*
 * Pairs a value expression with a target type name and writes them as CAST(value AS type). Both
 * Value and TargetName must be set before Reconstruct, which dereferences each without a null
 * check.
 */
using BranoMex.DataAbstract.Schema;

namespace BranoMex.DataAbstract.Server.DASQL
{
    public sealed class CastExpression : Expression
    {
        private Expression _value;
        private TypeNameElement _targetName;

        public Expression Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public TypeNameElement TargetName
        {
            get { return _targetName; }
            set { _targetName = value; }
        }

        public override void Reconstruct(SqlQueryBuilder builder)
        {
            builder.Append("CAST(");
            _value.Reconstruct(builder);
            builder.Append(" AS ");
            // The type name is written through NameElement, so it appears exactly as its Name
            // string.
            _targetName.Reconstruct(builder);
            builder.Append(")");
        }

        public CastExpression()
        {
            
        }

        public CastExpression(SourcePosition position) : base(position)
        {
        }

        public CastExpression(Tokenizer parser) : base(parser)
        {
        }
    }
}
