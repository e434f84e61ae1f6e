/*
 * One assignment in a SET list, pairing a column name with a value expression and writing it as
 * "column = value".
 */
namespace BranoMex.DataAbstract.Server.DASQL
{
    public class SetClauseElement : ParsedElement
    {
        private ColumnNameElement _field;
        private Expression _value;

        public ColumnNameElement Field
        {
            get { return _field; }
            set { _field = value; }
        }

        public Expression Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public override void Reconstruct(SqlQueryBuilder builder)
        {
            // Both Field and Value must be set, since each is dereferenced directly; Field qty
            // with Value 5 prints "qty = 5".
            _field.Reconstruct(builder);
            builder.Append(" = ");
            _value.Reconstruct(builder);
        }

        public SetClauseElement()
        {
            
        }

        public SetClauseElement(SourcePosition position) : base(position)
        {
        }

        public SetClauseElement(Tokenizer parser) : base(parser)
        {
        }
    }
}
