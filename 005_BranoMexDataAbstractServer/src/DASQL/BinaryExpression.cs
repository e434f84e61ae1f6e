/*
 * Represents a two-operand expression whose operator and operands are fixed at construction, and
 * writes it back as parenthesised SQL text. Reconstruct recurses into the left operand, appends
 * the operator token chosen by a switch, then recurses into the right operand, so nested
 * expressions come out fully bracketed.
 */
namespace BranoMex.DataAbstract.Server.DASQL
{
    public sealed class BinaryExpression : Expression
    {
        private readonly Expression _left;
        private readonly Expression _right;
        private readonly BinaryOperator _operator;

        /// <summary>
        /// Operands are stored as given with no null check; Reconstruct later dereferences both, so
        /// both must be non-null.
        /// </summary>
        public BinaryExpression(Tokenizer parser, BinaryOperator @operator, Expression left, Expression right)
            : base(parser)
        {
            _operator = @operator;

            _left = left;
            _right = right;
        }

        public Expression Left
        {
            get { return _left; }
        }

        public Expression Right
        {
            get { return _right; }
        }

        public BinaryOperator Operator
        {
            get { return _operator; }
        }

        public override void Reconstruct(SqlQueryBuilder builder)
        {
            // Every binary node wraps itself in parentheses, so a tree for a + b * c prints as "(a
            // + (b * c))", keeping the tree's grouping whatever the target dialect's operator
            // precedence.
            builder.Append("(");
            _left.Reconstruct(builder);

            // Each listed operator maps to one token padded with single spaces; Concat writes "||"
            // and Modulo writes "%".
            switch (_operator)
            {
                case BinaryOperator.Multiply:
                    builder.Append(" * ");
                    break;
                case BinaryOperator.Divide:
                    builder.Append(" / ");
                    break;
                case BinaryOperator.Add:
                    builder.Append(" + ");
                    break;
                case BinaryOperator.Subtract:
                    builder.Append(" - ");
                    break;
                case BinaryOperator.Concat:
                    builder.Append(" || ");
                    break;
                case BinaryOperator.Equal:
                    builder.Append(" = ");
                    break;
                case BinaryOperator.NotEqual:
                    builder.Append(" <> ");
                    break;
                case BinaryOperator.Less:
                    builder.Append(" < ");
                    break;
                case BinaryOperator.Greater:
                    builder.Append(" > ");
                    break;
                case BinaryOperator.LessOrEqual:
                    builder.Append(" <= ");
                    break;
                case BinaryOperator.GreaterOrEqual:
                    builder.Append(" >= ");
                    break;
                case BinaryOperator.Like:
                    builder.Append(" LIKE ");
                    break;
                case BinaryOperator.Between:
                    builder.Append(" BETWEEN ");
                    break;
                case BinaryOperator.NotBetween:
                    builder.Append(" NOT BETWEEN ");
                    break;
                case BinaryOperator.NotIn:
                    builder.Append(" NOT IN ");
                    break;
                case BinaryOperator.In:
                    builder.Append(" IN ");
                    break;
                case BinaryOperator.And:
                    builder.Append(" AND ");
                    break;
                case BinaryOperator.Or:
                    builder.Append(" OR ");
                    break;
                case BinaryOperator.Modulo:
                    builder.Append(" % ");
                    break;
            }

            _right.Reconstruct(builder);
            builder.Append(")");
        }
    }
}
