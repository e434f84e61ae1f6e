/*
 * A numeric literal held as a decimal and written back as text.
 */
using System.Globalization;

namespace BranoMex.DataAbstract.Server.DASQL
{
    public sealed class NumberExpression : Expression
    {
        private decimal _value;

        public decimal Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public override void Reconstruct(SqlQueryBuilder builder)
        {
            // Invariant formatting keeps a dot as the decimal separator whatever the server
            // culture, so 1.5 prints as "1.5" and not as "1,5".
            builder.Append(_value.ToString(NumberFormatInfo.InvariantInfo));
        }

        public NumberExpression()
        {
            
        }

        public NumberExpression(SourcePosition position) : base(position)
        {
        }

        public NumberExpression(Tokenizer parser) : base(parser)
        {
        }
    }
}
