/*
 * A select-list item that writes its Value string verbatim and unchanged into the query builder,
 * with the same three construction paths as the other parsed elements.
 */
using BranoMex.DataAbstract.Schema;

namespace BranoMex.DataAbstract.Server.DASQL
{
    public sealed class AsteriskSelectItemElement : SelectItemElement
    {
        public string Value { get; set; }
        public override void Reconstruct(SqlQueryBuilder builder)
        {
            builder.Append(Value);
        }

        public AsteriskSelectItemElement()
        {
            
        }

        public AsteriskSelectItemElement(SourcePosition position) : base(position)
        {
        }

        public AsteriskSelectItemElement(Tokenizer parser) : base(parser)
        {
        }
    }
}
