/*
 * Carries a parser error message together with the row and column where the error occurred.
 */
using System;

namespace BranoMex.DataAbstract.Server.Sql
{
   /// <summary>
   /// Summary description for SQLParserException.
   /// </summary>
   public class SQLParserException : Exception
   {
      private int fRow;
      private int fCol;

      public SQLParserException(int row, int col, string message)
         : base(message)
      {
         this.fRow = row;
         this.fCol = col;
      }

      /// <summary>
      /// The message is passed through string.Format before delegating. A malformed format string
      /// or too few args therefore throws FormatException instead of building this exception.
      /// </summary>
      public SQLParserException(int row, int col, string message, params object[] args)
         : this(row, col, string.Format(message, args))
      {
      }

      public int Row
      {
         get { return this.fRow; }
         private set { this.fRow = value; }
      }
      public int Col
      {
         get { return this.fCol; }
         private set { this.fCol = value; }
      }
   }
}
