/*
 * Abstract base for the clauses of a query, such as WHERE, GROUP BY and HAVING; it only forwards
 * constructors.
 */
namespace BranoMex.DataAbstract.Server.DASQL
{
    public abstract class QueryClauseElement : ParsedElement
    {
        protected QueryClauseElement()
        {
            
        }

        protected QueryClauseElement(SourcePosition position) : base(position)
        {
        }

        protected QueryClauseElement(Tokenizer parser) : base(parser)
        {
        }
    }
}
