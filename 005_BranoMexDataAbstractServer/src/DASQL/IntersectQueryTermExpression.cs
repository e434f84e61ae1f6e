/*
 * Combines two query expressions with INTERSECT, optionally with ALL and a CORRESPONDING BY list,
 * and writes them as one parenthesised query. Its fields and output layout mirror
 * ExceptSelectExpression.
 */
namespace BranoMex.DataAbstract.Server.DASQL
{
    public sealed class IntersectQueryTermExpression : QueryExpression
    {
        private QueryExpression _left;
        private QueryExpression _right;
        private bool _all;
        private CorrespondingSpecElement _corresponding;

        public QueryExpression Left
        {
            get { return _left; }
            set { _left = value; }
        }

        public QueryExpression Right
        {
            get { return _right; }
            set { _right = value; }
        }

        public bool All
        {
            get { return _all; }
            set { _all = value; }
        }

        public CorrespondingSpecElement Corresponding
        {
            get { return _corresponding; }
            set { _corresponding = value; }
        }

        public override void Reconstruct(SqlQueryBuilder builder)
        {
            // The outer parentheses let the result nest inside another set operation without
            // changing its grouping.
            builder.Append("(");
            _left.Reconstruct(builder);

            builder.Append(" INTERSECT");

            if (_all)
                builder.Append(" ALL");

            // The corresponding spec is optional; when present it sits between the keywords and
            // the right query, for example "(q1 INTERSECT ALL CORRESPONDING BY(a) q2)".
            if (_corresponding != null)
            {
                builder.Append(" ");
                _corresponding.Reconstruct(builder);
            }

            builder.Append(" ");
            _right.Reconstruct(builder);
            builder.Append(")");
        }

        public IntersectQueryTermExpression()
        {
            
        }

        public IntersectQueryTermExpression(SourcePosition position) : base(position)
        {
        }

        public IntersectQueryTermExpression(Tokenizer parser) : base(parser)
        {
        }
    }
}
