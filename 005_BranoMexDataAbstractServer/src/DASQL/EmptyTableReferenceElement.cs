/*
 * A table reference that stands for no real table: it stores an alias but always writes the fixed
 * placeholder "{{DUAL}}", ignoring the alias and everything else it holds.
 */
using System.Linq;

namespace BranoMex.DataAbstract.Server.DASQL
{
    public class EmptyTableReferenceElement : TableReferenceElement
    {
        private string _alias;

        public override string Alias
        {
            get { return _alias; }
            set { _alias = value; }
        }

        public override void Reconstruct(SqlQueryBuilder builder)
        {
            builder.Append("{{DUAL}}");
        }

        public EmptyTableReferenceElement()
        {
            
        }

        public EmptyTableReferenceElement(SourcePosition position) : base(position)
        {
        }

        public EmptyTableReferenceElement(Tokenizer parser) : base(parser)
        {
        }
    }
}
