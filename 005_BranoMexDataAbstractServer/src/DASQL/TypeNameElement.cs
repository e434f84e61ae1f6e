/*
 * A name element for a data type, used as the target of CAST; it prints its Name unchanged.
 */
namespace BranoMex.DataAbstract.Server.DASQL
{
    public class TypeNameElement : NameElement
    {
        public TypeNameElement()
        {
            
        }

        public TypeNameElement(SourcePosition position) : base(position)
        {
        }

        public TypeNameElement(Tokenizer parser) : base(parser)
        {
        }
    }
}
