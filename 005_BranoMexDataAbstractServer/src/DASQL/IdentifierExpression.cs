/*
 * A named reference in an expression, such as a column. It also carries the schema field, database
 * field name, prefix and table reference linked to it. Reconstruct prints only the identifier
 * text; the other fields are stored for code outside this class.
 */
using BranoMex.DataAbstract.Schema;

namespace BranoMex.DataAbstract.Server.DASQL
{
    public sealed class IdentifierExpression : Expression
    {
        private string _prefix;
        private string _identifier;
        private SchemaField _schemaField;
        private string _databaseFieldName;
        private TableReferenceElement _tableReference;

        public string Prefix
        {
            get { return _prefix; }
            set { _prefix = value; }
        }

        public string Identifier
        {
            get { return _identifier; }
            set { _identifier = value; }
        }

        public SchemaField SchemaField
        {
            get { return _schemaField; }
            set { _schemaField = value; }
        }

        public string DatabaseFieldName
        {
            get { return _databaseFieldName; }
            set { _databaseFieldName = value; }
        }

        public TableReferenceElement TableReference
        {
            get { return _tableReference; }
            set { _tableReference = value; }
        }

        public override void Reconstruct(SqlQueryBuilder builder)
        {
            // Prefix is not written here, unlike in ExpressionSelectItemElement, so a reference
            // with Prefix t and Identifier a prints just "a".
            builder.Append(_identifier);
        }

        public IdentifierExpression()
        {
            
        }

        public IdentifierExpression(SourcePosition position) : base(position)
        {
        }

        public IdentifierExpression(Tokenizer parser) : base(parser)
        {
        }
    }
}
