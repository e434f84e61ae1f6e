/*
 * Holds the column list of a CORRESPONDING BY clause, used by set operations such as EXCEPT and
 * INTERSECT, and prints it as a comma-separated list in parentheses.
 */
using System.Collections.Generic;
using System.Linq;

namespace BranoMex.DataAbstract.Server.DASQL
{
    public sealed class CorrespondingSpecElement : ParsedElement
    {
        private readonly List<ColumnNameElement> _corresponding = new List<ColumnNameElement>();

        public List<ColumnNameElement> Corresponding
        {
            get { return _corresponding; }
        }

        public override void Reconstruct(SqlQueryBuilder builder)
        {
            var element = this;

            builder.Append("CORRESPONDING BY(");

            for (var index = 0; index < element.Corresponding.Count; index++)
            {
                // A comma goes before every item but the first, so columns a and b give
                // "CORRESPONDING BY(a, b)"; an empty list gives "CORRESPONDING BY()".
                if (index > 0)
                {
                    builder.Append(", ");
                }

                element.Corresponding[index].Reconstruct(builder);
            }

            builder.Append(")");
        }

        public CorrespondingSpecElement()
        {
            
        }

        public CorrespondingSpecElement(SourcePosition position) : base(position)
        {
        }

        public CorrespondingSpecElement(Tokenizer parser) : base(parser)
        {
        }
    }
}
