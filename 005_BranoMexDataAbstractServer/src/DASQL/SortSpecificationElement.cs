/*
 * One ORDER BY key, either a column name or a positional number, with an optional direction. It
 * also carries a database field name and table reference that Reconstruct does not print.
 */
namespace BranoMex.DataAbstract.Server.DASQL
{
    public class SortSpecificationElement : ParsedElement
    {
        private ColumnNameElement _keyColumn;
        private int _keyInt;
        private OrderSpecification _order;
        private string _databaseFieldName;
        private TableReferenceElement _tableReference;

        public ColumnNameElement KeyColumn
        {
            get { return _keyColumn; }
            set { _keyColumn = value; }
        }

        public int KeyInt
        {
            get { return _keyInt; }
            set { _keyInt = value; }
        }

        public OrderSpecification Order
        {
            get { return _order; }
            set { _order = value; }
        }

        public string DatabaseFieldName
        {
            get { return _databaseFieldName; }
            set { _databaseFieldName = value; }
        }

        public TableReferenceElement TableReference
        {
            get { return _tableReference; }
            set { _tableReference = value; }
        }

        public override void Reconstruct(SqlQueryBuilder builder)
        {
            // A column key takes priority and KeyInt is used only when KeyColumn is null. A key
            // column together with KeyInt 2 prints the column, while no column with KeyInt 2
            // prints "2".
            if (_keyColumn != null)
            {
                _keyColumn.Reconstruct(builder);
            }
            else
            {
                // KeyInt defaults to 0, so an element with no key column and no number set prints
                // "0".
                builder.Append(_keyInt.ToString());
            }

            // Only Asc and Desc add a keyword; any other order value writes no direction, so the
            // output is just the key, for example "name".
            switch (_order)
            {
                case OrderSpecification.Asc:
                {
                    builder.Append(" ASC");
                    break;
                }
                case OrderSpecification.Desc:
                {
                    builder.Append(" DESC");
                    break;
                }
            }
        }

        public SortSpecificationElement()
        {
            
        }

        public SortSpecificationElement(SourcePosition position) : base(position)
        {
        }

        public SortSpecificationElement(Tokenizer parser) : base(parser)
        {
        }
    }
}
