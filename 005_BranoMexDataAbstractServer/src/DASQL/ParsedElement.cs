/*
 * Root of the parsed query tree. Every element records its source position and writes itself into
 * a SqlQueryBuilder, and ToString reuses that writer to return the element's SQL text.
 */
using System.Text;

namespace BranoMex.DataAbstract.Server.DASQL
{
    public abstract class ParsedElement 
    {
        private SourcePosition _position;

        public abstract void Reconstruct(SqlQueryBuilder builder);

        protected ParsedElement() : this(new SourcePosition(0, 0))
        {
        }

        /// <summary>
        /// A null tokenizer falls back to position (0, 0), the same default the parameterless
        /// constructor uses.
        /// </summary>
        protected ParsedElement(Tokenizer parser)
            : this(parser == null ? new SourcePosition(0, 0) : new SourcePosition(parser.Row, parser.Column))
        {
        }

        protected ParsedElement(SourcePosition position)
        {
            _position = position;
        }


        public SourcePosition Position
        {
            get { return _position; }
            set { _position = value; }
        }

        public override string ToString()
        {
            var builder = new StringBuilder();
            Reconstruct(new SqlQueryBuilder(builder));

            return builder.ToString();
        }
    }
}
