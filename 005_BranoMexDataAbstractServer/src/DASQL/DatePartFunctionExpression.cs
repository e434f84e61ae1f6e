/*
 * Represents a DATEPART call on a value, with the date part kind fixed at construction, and writes
 * it back as SQL text.
 */
using System;

namespace BranoMex.DataAbstract.Server.DASQL
{
    public sealed class DatePartFunctionExpression : FunctionExpression
    {
        private readonly DatePartKind _datePart;

        public DatePartFunctionExpression(Tokenizer parser, Expression value, DatePartKind datePart) : base(parser)
        {
            var element = this;

            element.Value = value;

            _datePart = datePart;
        }

        public DatePartKind DatePart
        {
            get { return _datePart; }
        }

        public override void Reconstruct(SqlQueryBuilder builder)
        {
            var element = this;

            builder.Append("DATEPART(");
            element.Value.Reconstruct(builder);
            builder.Append(", ");
            // The part is written as its enum member name in upper case, placed after the value
            // argument.
            builder.Append(_datePart.ToString().ToUpperInvariant());
            builder.Append(")");
        }
    }
}
