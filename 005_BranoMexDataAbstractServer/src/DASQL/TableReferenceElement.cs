/*
 * Abstract base for anything usable as a table in a FROM list; each subclass decides where its
 * Alias is stored.
 */
using BranoMex.DataAbstract.Schema;

namespace BranoMex.DataAbstract.Server.DASQL
{
    public abstract class TableReferenceElement : ParsedElement
    {
        public abstract string Alias { get; set; }

        protected TableReferenceElement()
        {
            
        }

        protected TableReferenceElement(SourcePosition position) : base(position)
        {
        }

        protected TableReferenceElement(Tokenizer parser) : base(parser)
        {
        }
    }
}
