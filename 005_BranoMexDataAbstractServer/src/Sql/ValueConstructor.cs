using System.Collections.Generic;

namespace BranoMex.DataAbstract.Server.Sql
{
    /// <summary>
    /// The value constructor constructs a SimpleTable from multiple ValueLists.
    ///
    /// VALUES (1) => table with 1 column, 1 row
    /// VALUES (1,2) => table with 2 columns, 1 row
    /// VALUES (1),(2) => table with 1 column, 2 rows
    /// </summary>
    public sealed class ValueConstructor : SimpleTable
    {
        /// <summary>
        /// Each ValueList brings its own parentheses, so two rows give "VALUES (1), (2)"; an empty
        /// Items list leaves only "VALUES ".
        /// </summary>
        public override void Reconstruct(OutputOptions output)
        {
            ValueConstructor clause = this;
            output.Append("VALUES ");
            for (int i = 0; i < clause.Items.Count; i++)
            {
                if (i > 0)
                    output.Append(", ");
                clause.Items[i].Reconstruct(output);
            }
        }

        #region Properties
        private List<ValueList> fItems = new List<ValueList>();
        public List<ValueList> Items
        {
            get { return fItems; }
        }
        #endregion
        #region Constructors
        public ValueConstructor()
            : base()
        {
        }
        public ValueConstructor(SourcePosition position)
            : base(position)
        {
        }
        public ValueConstructor(Tokenizer parser)
            : base(parser)
        {
        }
        #endregion
    }

}
