/*
 * Represents an INTERSECT of two query expressions and rebuilds its SQL. Reconstruct wraps the
 * whole term in parentheses and writes the left side, the operator with optional ALL and
 * corresponding spec, then the right side.
 */
namespace BranoMex.DataAbstract.Server.Sql
{
    public sealed class IntersectQueryTerm : QueryExpression
    {
        public override void Reconstruct(OutputOptions output)
        {
            // With All set and no corresponding spec, a left side "A" and a right side "B" give
            // "(A INTERSECT ALL B)". Both Left and Right must be non-null here.
            output.Append("(");
            this.fLeft.Reconstruct(output);
            output.Append(" INTERSECT");
            if (All)
                output.Append(" ALL");
            // No space is written before fCorresponding, so any separator comes from its own
            // output.
            if (fCorresponding != null)
                fCorresponding.Reconstruct(output);
            output.Append(" ");
            this.fRight.Reconstruct(output);
            output.Append(")");
        }

        #region Properties
        public QueryExpression Left
        {
            get { return fLeft; }
            set { fLeft = value; }
        }
        public QueryExpression Right
        {
            get { return fRight; }
            set { fRight = value; }
        }
        public bool All
        {
            get { return fAll; }
            set { fAll = value; }
        }
        public CurrespondingSpec Corresponding
        {
            get { return fCorresponding; }
            set { fCorresponding = value; }
        }
        #endregion
        #region Fields
        private QueryExpression fLeft, fRight;
        private bool fAll;
        private CurrespondingSpec fCorresponding;
        #endregion
        #region Constructors
        public IntersectQueryTerm()
            : base()
        { }
        public IntersectQueryTerm(SourcePosition position)
            : base(position)
        { }
        public IntersectQueryTerm(Tokenizer parser)
            : base(parser)
        { }
        #endregion
    }
}
