namespace BranoMex.DataAbstract.Server.Sql
{
    /// <summary>
    /// A SimpleTable is a Select or an ValueConstructor (the <i>simple table value</i>.
    /// </summary>
    public abstract class SimpleTable : QueryExpression
    {
        /// <summary>
        /// Shared base for node kinds that can stand as a table-valued row source.
        /// </summary>
        protected SimpleTable()
            : base()
        {
        }
        protected SimpleTable(SourcePosition position)
            : base(position)
        {
        }
        protected SimpleTable(Tokenizer parser)
            : base(parser)
        {
        }
    }
}
