using System.Collections.Generic;
using BranoMex.DataAbstract.Data;

namespace BranoMex.DataAbstract.Server.Sql
{
    /// <summary>
    /// The ORDER query wraps a QueryExpression and defines ordering for columns in the result of the
    /// QueryExpression (must be applied on the outermost query term)
    /// </summary>
    public class OrderByQuery : QueryExpression
    {
        /// <summary>
        /// Writes the wrapped query first and then " ORDER BY" with the sort keys; Query must be
        /// set and an empty Items list leaves a bare keyword.
        /// </summary>
        public override void Reconstruct(OutputOptions output)
        {
            OrderByQuery q = this;
            q.Query.Reconstruct(output);
            output.Append(" ORDER BY ");
            for (int i = 0; i < q.Items.Count; i++)
            {
                if (i > 0)
                    output.Append(", ");
                this.Items[i].Reconstruct(output);
            }
        }

        #region Properties
        /// <summary>
        /// Sort keys are written in list order, which is the precedence of the ordering.
        /// </summary>
        private List<SortSpecification> fItems = new List<SortSpecification>();
        public List<SortSpecification> Items
        {
            get { return fItems; }
        }

        private QueryExpression fQuery;
        public QueryExpression Query
        {
            get { return fQuery; }
            set { fQuery = value; }
        }
        #endregion
        #region Constructors
        public OrderByQuery()
            : base()
        {
        }
        public OrderByQuery(SourcePosition position)
            : base(position)
        {
        }
        public OrderByQuery(Tokenizer parser)
            : base(parser)
        {
        }
        #endregion

    }
}
