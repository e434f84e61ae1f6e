/*
 * A subquery used as a table, written as the query's own text followed by an optional alias.
 */
using BranoMex.DataAbstract.Schema;

namespace BranoMex.DataAbstract.Server.DASQL
{
    public sealed class TableSubqueryReferenceElement : TableReferenceElement
    {
        private QueryExpression _query;
        private string _alias;

        public QueryExpression Query
        {
            get { return _query; }
            set { _query = value; }
        }

        public override string Alias
        {
            get { return _alias; }
            set { _alias = value; }
        }

        public override void Reconstruct(SqlQueryBuilder builder)
        {
            // No parentheses are added here; the query expression supplies any it needs, as the
            // set operations do.
            _query.Reconstruct(builder);

            // A null or empty alias is skipped; query q with alias s prints q's text followed by "
            // s".
            if ((Alias?.Length ?? 0) > 0)
            {
                builder.Append(" ");
                builder.Append(Alias);
            }
        }

        public TableSubqueryReferenceElement()
        {
            
        }

        public TableSubqueryReferenceElement(SourcePosition position) : base(position)
        {
        }

        public TableSubqueryReferenceElement(Tokenizer parser) : base(parser)
        {
        }
    }
}
