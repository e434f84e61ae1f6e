/*
 * Combines two query expressions with EXCEPT, optionally with ALL and a CORRESPONDING BY column
 * list, and writes the result as one parenthesised query. Left and Right must both be set before
 * Reconstruct, which recurses into each; Corresponding is optional.
 */
namespace BranoMex.DataAbstract.Server.DASQL
{
    public sealed class ExceptSelectExpression : QueryExpression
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

        /// <summary>
        /// Example: "(q1 EXCEPT ALL CORRESPONDING BY(a) q2)"; a space is written before the
        /// corresponding spec.
        /// </summary>
        public override void Reconstruct(SqlQueryBuilder builder)
        {
            builder.Append("(");
            _left.Reconstruct(builder);

            // The keyword order is fixed: EXCEPT, then ALL, then the corresponding spec, then the
            // right query, the same layout as IntersectQueryTermExpression.
            builder.Append(" EXCEPT");

            if (_all)
            {
                builder.Append(" ALL");
            }

            if (_corresponding != null)
            {
                builder.Append(" ");
                _corresponding.Reconstruct(builder);
            }

            // Without ALL or a spec the output is "(q1 EXCEPT q2)"; this space separates the last
            // keyword from the right query in every case.
            builder.Append(" ");
            _right.Reconstruct(builder);
            builder.Append(")");
        }

        public ExceptSelectExpression()
        {
            
        }

        public ExceptSelectExpression(SourcePosition position) : base(position)
        {
        }

        public ExceptSelectExpression(Tokenizer parser) : base(parser)
        {
        }
    }
}
