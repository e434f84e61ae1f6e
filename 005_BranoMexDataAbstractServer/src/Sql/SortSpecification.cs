/*
 * Describes one ORDER BY key and writes it back as SQL. The key is a column name or, when no
 * column is set, a numeric position, followed by an optional ASC or DESC keyword.
 */
namespace BranoMex.DataAbstract.Server.Sql
{
    /// <summary>
    /// A sort specification specifies a column by which to sort, and the ordering
    /// </summary>
    public class SortSpecification : ParsedElement
    {
        public override void Reconstruct(OutputOptions output)
        {
            // KeyColumn takes precedence, and KeyInt is used only when KeyColumn is null. For
            // example, KeyColumn null, KeyInt 2 and Order Desc render as "2 DESC".
            if (this.KeyColumn != null)
                this.KeyColumn.Reconstruct(output);
            else
                output.Append(KeyInt.ToString());
            // Any Order value other than Asc or Desc writes no keyword at all.
            switch (Order)
            {
                case OrderSpecification.Asc: output.Append(" ASC"); break;
                case OrderSpecification.Desc: output.Append(" DESC"); break;
            }
        }

        #region Properties
        private ColumnName fKeyColumn;
        public ColumnName KeyColumn
        {
            get { return fKeyColumn; }
            set { fKeyColumn = value; }
        }
        private int fKeyInt;
        public int KeyInt
        {
            get { return fKeyInt; }
            set { fKeyInt = value; }
        }
        private OrderSpecification fOrder;
        public OrderSpecification Order
        {
            get { return fOrder; }
            set { fOrder = value; }
        }

        /// <summary>
        /// DatabaseFieldName and TableReference are not used by Reconstruct. Both default to null
        /// and only carry data for other code.
        /// </summary>
        private string fDatabaseFieldname = null;
        public string DatabaseFieldName
        {
            get { return fDatabaseFieldname; }
            set { fDatabaseFieldname = value; }
        }

        private TableReference fTableReference = null;
        public TableReference TableReference
        {
            get { return fTableReference; }
            set { fTableReference = value; }
        }

        #endregion
        #region Constructors
        public SortSpecification()
            : base()
        {
        }
        public SortSpecification(SourcePosition position)
            : base(position)
        {
        }
        public SortSpecification(Tokenizer parser)
            : base(parser)
        {
        }
        #endregion
    }
}
