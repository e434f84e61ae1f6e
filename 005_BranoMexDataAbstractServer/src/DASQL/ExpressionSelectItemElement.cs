/*
 * One item in a select list: a value expression with an optional qualifying prefix and an optional
 * output alias. Reconstruct writes prefix, value and alias in that order. It does not print the
 * schema field, database field name or table reference; they are carried along for other code.
 */
using BranoMex.DataAbstract.Schema;

namespace BranoMex.DataAbstract.Server.DASQL
{
    public sealed class ExpressionSelectItemElement : SelectItemElement
    {
        private string _prefix;
        private string _alias;
        private string _databaseFieldName;
        private SchemaField _schemaField;
        private TableReferenceElement _tableReference;
        private Expression _value;

        public string Prefix
        {
            get { return _prefix; }
            set { _prefix = value; }
        }

        public string Alias
        {
            get { return _alias; }
            set { _alias = value; }
        }

        public string DatabaseFieldName
        {
            get { return _databaseFieldName; }
            set { _databaseFieldName = value; }
        }

        public SchemaField SchemaField
        {
            get { return _schemaField; }
            set { _schemaField = value; }
        }

        public TableReferenceElement TableReference
        {
            get { return _tableReference; }
            set { _tableReference = value; }
        }

        public Expression Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public override void Reconstruct(SqlQueryBuilder builder)
        {
            // A null or empty prefix writes nothing; otherwise the prefix and a dot go directly
            // before the value, so prefix t prints as "t." ahead of the value.
            if (!string.IsNullOrEmpty(_prefix))
            {
                builder.Append(_prefix);
                builder.Append(".");
            }

            _value.Reconstruct(builder);

            // The alias uses an explicit AS, so prefix t, value price and alias p print as
            // "t.price AS p".
            if (!string.IsNullOrEmpty(_alias))
            {
                builder.Append(" AS ");
                builder.Append(_alias);
            }
        }

        public ExpressionSelectItemElement()
        {
            
        }

        public ExpressionSelectItemElement(SourcePosition position) : base(position)
        {
        }

        public ExpressionSelectItemElement(Tokenizer parser) : base(parser)
        {
        }
    }
}
