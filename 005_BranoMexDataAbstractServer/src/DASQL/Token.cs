/*
 * Holds one immutable token from the tokenizer: its kind, its exact source text and its position,
 * with rows and columns counted from 1.
 */
namespace BranoMex.DataAbstract.Server.DASQL
{
	public class Token
	{
		private readonly int _row;
		private readonly int _column;
		private readonly TokenKind _kind;
		private readonly string _value;

		public Token(int row, int column, TokenKind kind, string value)
		{
			this._row = row;
			this._column = column;
			this._kind = kind;
			this._value = value;
		}

		public int Row
		{
			get { return this._row; }
		}

		public int Column
		{
			get { return this._column; }
		}

		public TokenKind Kind
		{
			get { return this._kind; }
		}

		public string Value
		{
			get { return this._value; }
		}

		public bool IsWhitespace
		{
			// Comments count as whitespace, so any navigation that skips whitespace also skips
			// comments.
			get { return this._kind == TokenKind.Whitespace || this._kind == TokenKind.Comment; }
		}
	}
}
