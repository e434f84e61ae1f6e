/*
 * Holds the grouping expressions of a GROUP BY clause and writes them as a comma-separated list.
 */
using System.Collections.Generic;

namespace BranoMex.DataAbstract.Server.DASQL
{
    public sealed class GroupByClauseElement : QueryClauseElement
    {
        private readonly List<Expression> _conditions = new List<Expression>();

        public List<Expression> Conditions
        {
            get { return _conditions; }
        }

        public override void Reconstruct(SqlQueryBuilder builder)
        {
            var element = this;

            // The leading space lets the clause follow earlier clause text directly; an empty list
            // leaves only " GROUP BY " in the output.
            builder.Append(" GROUP BY ");

            for (var index = 0; index < element.Conditions.Count; index++)
            {
                if (index > 0)
                {
                    builder.Append(", ");
                }

                element.Conditions[index].Reconstruct(builder);
            }
        }

        public GroupByClauseElement()
        {
            
        }

        public GroupByClauseElement(SourcePosition position) : base(position)
        {
        }

        public GroupByClauseElement(Tokenizer parser) : base(parser)
        {
        }
    }
}
