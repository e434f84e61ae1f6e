/*
 * Abstract base for entries of a select list, such as an asterisk item or an expression item; it
 * only forwards constructors to ParsedElement.
 */
using BranoMex.DataAbstract.Schema;

namespace BranoMex.DataAbstract.Server.DASQL
{
    public abstract class SelectItemElement : ParsedElement
    {
        protected SelectItemElement()
        {
            
        }

        protected SelectItemElement(SourcePosition position) : base(position)
        {
        }

        protected SelectItemElement(Tokenizer parser) : base(parser)
        {
        }
    }
}
