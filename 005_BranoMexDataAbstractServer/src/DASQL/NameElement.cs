/*
 * Abstract base for simple names such as column, table and type names; it stores one Name string
 * and writes it unquoted and unchanged when reconstructed.
 */
namespace BranoMex.DataAbstract.Server.DASQL
{
    public abstract class NameElement : ParsedElement
    {
        private string _name;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public override void Reconstruct(SqlQueryBuilder builder)
        {
            builder.Append(_name);
        }

        protected NameElement()
        {
            
        }

        protected NameElement(SourcePosition position) : base(position)
        {
        }

        protected NameElement(Tokenizer parser) : base(parser)
        {
        }
    }
}
