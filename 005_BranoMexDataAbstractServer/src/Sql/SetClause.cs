namespace BranoMex.DataAbstract.Server.Sql
{
    /// <summary>
    /// A SET clause is part of an UPDATE query.  It specifies a target column and a source value that
    /// is to be written to that column when the update is run
    /// </summary>
    public class SetClause : ParsedElement
    {
        /// <summary>
        /// Writes "column = value"; both Field and Value must be set before reconstruction.
        /// </summary>
        public override void Reconstruct(OutputOptions output)
        {
            Field.Reconstruct(output);
            output.Append(" = ");
            Value.Reconstruct(output);
        }
        #region Properties
        public ColumnName Field
        {
            get { return fField; }
            set { fField = value; }
        }

        public Expression Value
        {
            get { return fValue; }
            set { fValue = value; }
        }
        #endregion
        #region Fields
        private ColumnName fField;
        private Expression fValue;
        #endregion
        #region Constructors
        public SetClause()
            : base()
        {
        }
        public SetClause(SourcePosition position)
            : base(position)
        {
        }
        public SetClause(Tokenizer parser)
            : base(parser)
        {
        }
        #endregion
    }
}
