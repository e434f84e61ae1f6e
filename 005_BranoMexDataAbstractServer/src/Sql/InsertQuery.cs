/*
 * Represents an INSERT statement and rebuilds its SQL text. Reconstruct writes the target table,
 * then an optional parenthesised column list, then the row source held in Value, which
 * reconstructs itself.
 */
using System;
using System.Collections.Generic;

namespace BranoMex.DataAbstract.Server.Sql
{
    /// <summary>
    /// An INSERT query is a DML operation that inserts rows into a table.
    /// </summary>
    public class InsertQuery : Query
    {
        #region Methods

        public override void Reconstruct(OutputOptions output)
        {
            output.Append("INSERT INTO ");
            TableName.Reconstruct(output);
            // An empty Columns list leaves out the parentheses entirely. Otherwise the list
            // follows the table name with no space of its own, so columns a and b give "(a, b)".
            if (Columns.Count > 0)
            {
                output.Append("(");
                for (int i = 0; i < Columns.Count; i++)
                {
                    if (i > 0)
                        output.Append(", ");
                    Columns[i].Reconstruct(output);
                }
                output.Append(")");
            }
            // Value is dereferenced unconditionally, so it must be set before Reconstruct is
            // called. It can be any SimpleTable, such as a Select or a ValueConstructor.
            Value.Reconstruct(output);
        }
        #endregion
        #region Properties
        public TableName TableName
        {
            get { return fTableName; }
            set { fTableName = value; }
        }

        /// <summary>
        /// Columns starts empty and has only a getter, so callers fill it in place rather than
        /// replacing it.
        /// </summary>
        List<ColumnName> fColumns = new List<ColumnName>();
        public List<ColumnName> Columns
        {
            get { return fColumns; }
        }

        public SimpleTable Value
        {
            get { return fValue; }
            set { fValue = value; }
        }
        #endregion
        #region Overrides
        public override QueryType Type
        {
            get { return QueryType.Insert; }
        }
        #endregion
        #region Fields
        private TableName fTableName;
        private SimpleTable fValue;	// can be a ValueConstructor or a ssv

        #endregion
        #region Constructors
        public InsertQuery()
            : base()
        {
        }
        public InsertQuery(SourcePosition position)
            : base(position)
        {
        }
        public InsertQuery(Tokenizer parser)
            : base(parser)
        {
        }
        #endregion
    }
}
