/*
 * Abstract base for all value expressions in the parsed query tree; it forwards each constructor
 * to ParsedElement.
 */
namespace BranoMex.DataAbstract.Server.DASQL
{
    public abstract class Expression : ParsedElement
    {
        protected Expression()
        {
            
        }

        protected Expression(SourcePosition position) : base(position)
        {
        }

        protected Expression(Tokenizer parser) : base(parser)
        {
        }
    }
}
