/*
 * A name element for a column; it adds no state or behaviour and prints its Name exactly as
 * NameElement does.
 */
using BranoMex.DataAbstract.Schema;

namespace BranoMex.DataAbstract.Server.DASQL
{
    public class ColumnNameElement : NameElement
    {
        public ColumnNameElement()
        {
            
        }

        public ColumnNameElement(SourcePosition position) : base(position)
        {
        }

        public ColumnNameElement(Tokenizer parser) : base(parser)
        {
        }
    }
}
