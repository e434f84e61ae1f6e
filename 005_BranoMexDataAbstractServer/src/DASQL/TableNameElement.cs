/*
 * A name element for a table; it adds nothing to NameElement and prints its Name unchanged.
 */
namespace BranoMex.DataAbstract.Server.DASQL
{
    public class TableNameElement : NameElement
    {
        public TableNameElement()
        {
            
        }

        public TableNameElement(SourcePosition position) : base(position)
        {
        }

        public TableNameElement(Tokenizer parser) : base(parser)
        {
        }
    }
}
