/*
 * Appends SQL text to a StringBuilder supplied by the caller and starts a new line when a piece
 * would carry the current line past WrapAt characters, tracking the line length itself.
 */
using System.Text;

namespace BranoMex.DataAbstract.Server.DASQL
{
	public sealed class SqlQueryBuilder
	{
		private readonly StringBuilder _buffer;
		/// <summary>
		/// A WrapAt of zero or less turns wrapping off.
		/// </summary>
		private int _wrapAt = 70;

		private int _lineLength;

		public SqlQueryBuilder(StringBuilder buffer)
		{
			this._buffer = buffer;
		}

		public int WrapAt
		{
			get { return this._wrapAt; }
			set { this._wrapAt = value; }
		}

		public void Append(string value)
		{
			// Breaks only if the line already holds text, so an over-long piece sits on its own
			// line; e.g. WrapAt 70, line length 65, a 10-char piece: 75 > 70, so a break comes
			// first.
			if (this._wrapAt > 0 && this._lineLength + (value?.Length ?? 0) > this._wrapAt && this._lineLength != 0)
			{
				this.AppendLine();
			}

			// Newlines inside a value are counted as ordinary characters.
			this._lineLength += (value?.Length ?? 0);
			this._buffer.Append(value);
		}

		public void AppendFormat(string value, params object[] args)
		{
			Append(string.Format(value, args));
		}

		public void AppendLine()
		{
			this._buffer.AppendLine();
			this._lineLength = 0;
		}

		public override string ToString()
		{
			return this._buffer.ToString();
		}
	}
}
