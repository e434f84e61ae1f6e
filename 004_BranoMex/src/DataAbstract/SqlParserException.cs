using System;


namespace BranoMex.DataAbstract
{
    [BranoMex.SDK.Remotable]
    public class SqlParserException : BranoMex.DataAbstract.DAException
    {
        #region Private members
        private int FRow;
        private int FColumn;
        #endregion

        public SqlParserException(int row, int column, String message)
            : base(String.Format("{0} (line {1}, column {2})", message, row, column))
        {
            FRow = row;
            FColumn = column;
        }

        /// <summary>
        /// Fills message with args first, then passes the result on. A call with a single string
        /// argument binds to the aQuery overload below instead, so that string is appended as query
        /// text rather than formatted in.
        /// </summary>
        public SqlParserException(int row, int column, string message, params object[] args)
            : this(row, column, string.Format(message, args))
        {
        }

        public SqlParserException(int row, int column, string message, string aQuery)
            : base(String.Format("{0} (line {1}, column {2}, '{3}')", message, row, column, aQuery))
        {
            FRow = row;
            FColumn = column;
        }

        #region Properties
        /// <summary>
        /// Setting Row or Column later does not change Message, because the message text is fixed
        /// when the exception is constructed.
        /// </summary>
        public int Row
        {
            get { return FRow; }
            set { FRow = value; }
        }

        public int Column
        {
            get { return FColumn; }
            set { FColumn = value; }
        }
        #endregion
    }
}
