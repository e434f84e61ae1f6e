/*
 * Splits SQL text into a list of tokens once, at construction, then lets a parser walk that list
 * with a cursor. Parse scans a character array padded with four NUL characters, so a few
 * characters of lookahead never run past the array, and a NUL marks the end of input. Each pass of
 * its loop emits one token and advances by that token's length, and it ends by adding an EOF
 * token. Words are looked up in a sorted keyword table by case-insensitive binary search. Next and
 * Back move the cursor, optionally skipping whitespace and comment tokens, and stop at the ends of
 * the list.
 */
using System.Collections.Generic;


namespace BranoMex.DataAbstract.Server.DASQL
{
#pragma warning disable 1591 // XmlComment

	public class Tokenizer
	{
		/// <summary>
		/// Sorted by keyword text in ascending ordinal order; CheckReserved binary-searches it, so
		/// a keyword added out of order may make it and others unfindable.
		/// </summary>
		static private RTToken[] fKeywords;
		/// <summary>
		/// Upper-case lookup covering only codes 0 to 127; CheckReserved only passes it characters
		/// below 128, because words holding a non-ASCII character skip the keyword check.
		/// </summary>
		static private char[] fUpTable;
		private List<Token> fTokens;
		/// <summary>
		/// Cursor into fTokens, starting at 0.
		/// </summary>
		private int fCurrToken;

		static Tokenizer()
		{
			fKeywords = GetKeywords();
			fUpTable = new char[128];

			for (int i = 0; i <= 127; i++)
			{
				fUpTable[i] = ((char) i);
			}

			// Lower-case letters map to upper-case and every other code maps to itself; e.g. 'q'
			// (113) becomes 'Q' (81).
			for (int i = 'a'; i <= 'z'; i++)
			{
				fUpTable[i] = (char) ('A' + (i - 'a'));
			}
		}

		/// <summary>
		/// The whole input is tokenized here, so a lexical error throws SqlParserException from the
		/// constructor.
		/// </summary>
		public Tokenizer(string data, bool skipWhitespace)
		{
			this.fTokens = new List<Token>(64);
			// The four NULs let the scanners read up to a few characters past the last real one
			// without bounds checks; a null data concatenates as empty, giving a single EOF token.
			this.Parse((data + "\0\0\0\0").ToCharArray());
			// If the first token is whitespace or a comment, moves to the first other token; with
			// none, Next settles on the final EOF token.
			if (skipWhitespace && this.fTokens[this.fCurrToken].IsWhitespace)
				this.Next(true);
		}

		/// <summary>
		/// Entries must stay in ascending ordinal order of their text, since '_' sorts after
		/// letters; e.g. CHARACTER_LENGTH precedes CHAR_LENGTH because 'A' &lt; '_'.
		/// </summary>
		private static RTToken[] GetKeywords()
		{
			List<RTToken> keys = new List<RTToken>(128);

			keys.Add(new RTToken(TokenKind.All, "ALL"));
			keys.Add(new RTToken(TokenKind.And, "AND"));
			keys.Add(new RTToken(TokenKind.As, "AS"));
			keys.Add(new RTToken(TokenKind.Asc, "ASC"));
			keys.Add(new RTToken(TokenKind.Avg, "AVG"));
			keys.Add(new RTToken(TokenKind.Between, "BETWEEN"));
			keys.Add(new RTToken(TokenKind.BitLength, "BIT_LENGTH"));
			keys.Add(new RTToken(TokenKind.Both, "BOTH"));
			keys.Add(new RTToken(TokenKind.By, "BY"));
			keys.Add(new RTToken(TokenKind.Case, "CASE"));
			keys.Add(new RTToken(TokenKind.Cast, "CAST"));
			keys.Add(new RTToken(TokenKind.CharacterLength, "CHARACTER_LENGTH"));
			keys.Add(new RTToken(TokenKind.CharLength, "CHAR_LENGTH"));
			keys.Add(new RTToken(TokenKind.Coalesce, "COALESCE"));
			keys.Add(new RTToken(TokenKind.Corresponding, "CORRESPONDING"));
			keys.Add(new RTToken(TokenKind.Count, "COUNT"));
			keys.Add(new RTToken(TokenKind.CurrentDate, "CURRENT_DATE"));
			keys.Add(new RTToken(TokenKind.CurrentTime, "CURRENT_TIME"));
			keys.Add(new RTToken(TokenKind.CurrentTimestamp, "CURRENT_TIMESTAMP"));
			keys.Add(new RTToken(TokenKind.DatePart, "DATEPART"));
			keys.Add(new RTToken(TokenKind.Day, "DAY"));
			keys.Add(new RTToken(TokenKind.Delete, "DELETE"));
			keys.Add(new RTToken(TokenKind.Desc, "DESC"));
			keys.Add(new RTToken(TokenKind.Distinct, "DISTINCT"));
			keys.Add(new RTToken(TokenKind.Else, "ELSE"));
			keys.Add(new RTToken(TokenKind.End, "END"));
			keys.Add(new RTToken(TokenKind.Except, "EXCEPT"));
			keys.Add(new RTToken(TokenKind.Exists, "EXISTS"));
			keys.Add(new RTToken(TokenKind.False, "FALSE"));
			keys.Add(new RTToken(TokenKind.For, "FOR"));
			keys.Add(new RTToken(TokenKind.From, "FROM"));
			keys.Add(new RTToken(TokenKind.Full, "FULL"));
			keys.Add(new RTToken(TokenKind.Group, "GROUP"));
			keys.Add(new RTToken(TokenKind.Having, "HAVING"));
			keys.Add(new RTToken(TokenKind.Hour, "HOUR"));
			keys.Add(new RTToken(TokenKind.Iif, "IIF"));
			keys.Add(new RTToken(TokenKind.In, "IN"));
			keys.Add(new RTToken(TokenKind.Inner, "INNER"));
			keys.Add(new RTToken(TokenKind.Insert, "INSERT"));
			keys.Add(new RTToken(TokenKind.Intersect, "INTERSECT"));
			keys.Add(new RTToken(TokenKind.Into, "INTO"));
			keys.Add(new RTToken(TokenKind.Is, "IS"));
			keys.Add(new RTToken(TokenKind.Coalesce, "ISNULL")); /* same as COALESCE */
			keys.Add(new RTToken(TokenKind.Join, "JOIN"));
			keys.Add(new RTToken(TokenKind.Leading, "LEADING"));
			keys.Add(new RTToken(TokenKind.Left, "LEFT"));
			keys.Add(new RTToken(TokenKind.Like, "LIKE"));
			keys.Add(new RTToken(TokenKind.Lower, "LOWER"));
			keys.Add(new RTToken(TokenKind.TrimLeft, "LTRIM")); /* same as TRIM(LEADING) */
			keys.Add(new RTToken(TokenKind.Max, "MAX"));
			keys.Add(new RTToken(TokenKind.Min, "MIN"));
			keys.Add(new RTToken(TokenKind.Minute, "MINUTE"));
			keys.Add(new RTToken(TokenKind.Month, "MONTH"));
			keys.Add(new RTToken(TokenKind.Natural, "NATURAL"));
			keys.Add(new RTToken(TokenKind.Not, "NOT"));
			keys.Add(new RTToken(TokenKind.Null, "NULL"));
			keys.Add(new RTToken(TokenKind.OctetLength, "OCTET_LENGTH"));
			keys.Add(new RTToken(TokenKind.On, "ON"));
			keys.Add(new RTToken(TokenKind.Or, "OR"));
			keys.Add(new RTToken(TokenKind.Order, "ORDER"));
			keys.Add(new RTToken(TokenKind.Outer, "OUTER"));
			keys.Add(new RTToken(TokenKind.Over, "OVER"));
			keys.Add(new RTToken(TokenKind.Right, "RIGHT"));
			keys.Add(new RTToken(TokenKind.TrimRight, "RTRIM")); /* same as TRIM(TRAILING) */
			keys.Add(new RTToken(TokenKind.Second, "SECOND"));
			keys.Add(new RTToken(TokenKind.Select, "SELECT"));
			keys.Add(new RTToken(TokenKind.Set, "SET"));
			keys.Add(new RTToken(TokenKind.Skip, "SKIP"));
			keys.Add(new RTToken(TokenKind.Substring, "SUBSTRING"));
			keys.Add(new RTToken(TokenKind.Sum, "SUM"));
			keys.Add(new RTToken(TokenKind.Then, "THEN"));
			keys.Add(new RTToken(TokenKind.Top, "TOP"));
			keys.Add(new RTToken(TokenKind.Trailing, "TRAILING"));
			keys.Add(new RTToken(TokenKind.Trim, "TRIM"));
			keys.Add(new RTToken(TokenKind.True, "TRUE"));
			keys.Add(new RTToken(TokenKind.Union, "UNION"));
			keys.Add(new RTToken(TokenKind.Unknown, "UNKNOWN"));
			keys.Add(new RTToken(TokenKind.Update, "UPDATE"));
			keys.Add(new RTToken(TokenKind.Upper, "UPPER"));
			keys.Add(new RTToken(TokenKind.Values, "VALUES"));
			keys.Add(new RTToken(TokenKind.Week, "WEEK"));
			keys.Add(new RTToken(TokenKind.When, "WHEN"));
			keys.Add(new RTToken(TokenKind.Where, "WHERE"));
			keys.Add(new RTToken(TokenKind.Year, "YEAR"));

			return keys.ToArray();
		}

		/// <summary>
		/// One left-to-right pass: s is the current offset, row counts lines from 1, and col2 is
		/// the offset where the current line starts, so a token's column is s - col2 + 1.
		/// </summary>
		private void Parse(char[] data)
		{
			int count;
			char c;
			TokenKind kind;
			int ix;
			// Remembers a b, x or n prefix seen before a quote: 1 for bit, 2 for hex, 3 for
			// national; it is reset to 0 once a quoted token closes.
			int stype = 0;
			int row = 1;
			int col2 = 0;
			int s = 0;
			do
			{
				// Position is taken before scanning, so a token spanning lines, and any error
				// raised while scanning it, reports where it starts.
				Token t = new Token(row, s - col2 + 1, TokenKind.EOF, null);
				c = data[s];

				// A b, x or n right before a quote moves s onto the quote, so the prefix letter is
				// left out of the token text while the column still points at it; e.g. X'1F' gives
				// HexNumber text '1F'. Any other character before a quote is scanned normally.
				if (data[s + 1] == '\'')
				{
					if ((c == 'b') || (c == 'B'))
					{
						s++;
						stype = 1;
					}
					else if ((c == 'x') || (c == 'X'))
					{
						s++;
						stype = 2;
					}
					else if ((c == 'n') || (c == 'N'))
					{
						s++;
						stype = 3;
					}
					c = data[s];
				}
				// A word starts with an ASCII letter, an underscore, or any character above 127
				// except the non-breaking space.
				if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c == '_') || (c > 127 && c != '\u00A0'))
				{
					bool nonAscii = false;
					// Words also continue with digits and hyphens, so a-b scans as one word.
					for (ix = s; ((((data[ix] >= 'A' && data[ix] <= 'Z') || (data[ix] >= '0' && data[ix] <= '9')) ||
								  (data[ix] >= 'a' && data[ix] <= 'z')) || (data[ix] == '-')) || (data[ix] == '_') ||
						 (data[ix] > 127 && data[ix] != '\u00A0'); ix++)
					{
						if (data[ix] > 127) nonAscii = true;
					}

					count = ix - s;
					// A word holding any non-ASCII character is always an Identifier and never
					// reaches the keyword search.
					if (nonAscii) kind = TokenKind.Identifier;
					else kind = CheckReserved(data, s, count);
				}
				else
				{
					switch (c) /*get token kind and size*/
					{
						// Parameter: a : or @ prefix followed either by a double-quoted name,
						// where a doubled quote is an escape, or by letters, digits, underscores
						// and hyphens.
						case ':':
						case '@':
							ix = s + 1;
							if (data[ix] == '"')
							{
								ix = s + 2;
								while (data[ix] != 0 && data[ix] != '"')
								{
									if (data[ix] == '\r')
									{
										if (data[ix + 1] == '\n') ix++;
										col2 = ix + 1;
										row++;
									}
									else if (data[ix] == '\n')
									{
										col2 = ix + 1;
										row++;
									}

									ix++;
									while (data[ix] == '"' && data[ix + 1] == '"') ix += 2;
								}


								// Reaching the NUL padding instead of a quote means the name was
								// never closed.
								if (data[ix] == '"')
								{
									kind = TokenKind.Parameter;
									stype = 0;
								}
								else throw new SqlParserException(t.Row, t.Column, "String constant was not closed");

								// Counts the prefix, both quotes and the name; e.g. @"a b" is 6
								// characters.
								count = (ix - s) + 1;
							}
							else /*identifiers*/
							{
								while ((data[ix] >= 'A' && data[ix] <= 'Z') || (data[ix] >= 'a' && data[ix] <= 'z') ||
									   (data[ix] >= '0' && data[ix] <= '9') || (data[ix] == '_') ||
									   (data[ix] == '-')) ix++;

								// A bare : or @ with no name characters after it still yields a
								// one-character Parameter token.
								count = ix - s;
								kind = TokenKind.Parameter;
							}

							break;
						case ' ':
						case '\t':
						case '\n':
						case '\r':
						case '\u00A0':
							kind = TokenKind.Whitespace;
							ix = s;
							// Non-breaking space can start whitespace but only the four ASCII
							// whitespace chars continue it. The first char is scanned too, so a line
							// break that starts the run is counted.
							while (ix == s || data[ix] == '\t' || data[ix] == '\n' || data[ix] == '\r' || data[ix] == ' ')
							{
								// CR LF counts as one line break; col2 is set just past the break,
								// so the next token's column restarts at 1.
								if (data[ix] == '\r')
								{
									if (data[ix + 1] == '\n') ix++;
									col2 = ix + 1;
									row++;
								}
								else if (data[ix] == '\n')
								{
									col2 = ix + 1;
									row++;
								}

								ix++;
							}

							count = ix - s;
							break;
						// Double-quoted identifier; a doubled quote inside is skipped as an
						// escape, and the token text keeps its quotes.
						case '"':
							ix = s + 1;
							while (data[ix] != 0 && data[ix] != '"')
							{
								if (data[ix] == '\r')
								{
									if (data[ix + 1] == '\n') ix++;
									col2 = ix + 1;
									row++;
								}
								else if (data[ix] == '\n')
								{
									col2 = ix + 1;
									row++;
								}

								ix++;
								while (data[ix] == '"' && data[ix + 1] == '"') ix += 2;
							}

							if (data[ix] == '"')
							{
								kind = TokenKind.IdentifierString;
								stype = 0;
							}
							else throw new SqlParserException(t.Row, t.Column, "String constant was not closed");

							count = ix - s + 1;
							break;
						// Bracketed identifier; the first ] ends it, and the text keeps the
						// brackets.
						case '[':
							ix = s + 1;
							while (data[ix] != 0 && data[ix] != ']')
							{
								if (data[ix] == '\r')
								{
									if (data[ix + 1] == '\n') ix++;
									col2 = ix + 1;
									row++;
								}
								else if (data[ix] == '\n')
								{
									col2 = ix + 1;
									row++;
								}

								ix++;
							}

							if (data[ix] == ']')
							{
								kind = TokenKind.IdentifierString;
								stype = 0;
							}
							else throw new SqlParserException(t.Row, t.Column, "String constant was not closed");

							count = ix - s + 1;
							break;
						// A lone ] becomes its own token; [ never gets here because it always
						// opens a bracketed identifier.
						case ']':
							kind = TokenKind.BracketRight;
							count = 1;
							break;
						// String literal; doubled quotes are skipped both before the loop and
						// after each character, so '' right after the opening quote is not taken
						// as the close; e.g. '''' is one token holding one quote.
						case '\'':
							ix = s + 1;
							while (data[ix] == '\'' && data[ix + 1] == '\'') ix += 2;
							while (data[ix] != 0 && data[ix] != '\'')
							{
								if (data[ix] == '\r')
								{
									if (data[ix + 1] == '\n') ix++;
									col2 = ix + 1;
									row++;
								}
								else if (data[ix] == '\n')
								{
									col2 = ix + 1;
									row++;
								}

								ix++;
								while (data[ix] == '\'' && data[ix + 1] == '\'') ix += 2;
							}

							if (data[ix] == '\'')
							{
								// The prefix saved earlier picks the kind: B'..' is BitNumber,
								// X'..' HexNumber, N'..' NationalString, and no prefix gives
								// String.
								switch (stype)
								{
									case 1:
										kind = TokenKind.BitNumber;
										break;
									case 2:
										kind = TokenKind.HexNumber;
										break;
									case 3:
										kind = TokenKind.NationalString;
										break;
									default:
										kind = TokenKind.String;
										break;
								}

								stype = 0;
							}
							else throw new SqlParserException(t.Row, t.Column, "String constant was not closed");

							count = ix - s + 1;
							break;
						case '|':
							if (data[s + 1] == '|')
							{
								kind = TokenKind.ConcatenationOperator;
								count = 2;
							}
							else
							{
								kind = TokenKind.VerticalBar;
								count = 1;
							}

							break;
						case ',':
							kind = TokenKind.Comma;
							count = 1;
							break;
						case '%':
							kind = TokenKind.Percent;
							count = 1;
							break;
						case '&':
							kind = TokenKind.Ampersand;
							count = 1;
							break;
						case '(':
							kind = TokenKind.ParenthesisLeft;
							count = 1;
							break;
						case ')':
							kind = TokenKind.ParenthesisRight;
							count = 1;
							break;
						case '*':
							kind = TokenKind.Asterisk;
							count = 1;
							break;
						case '+':
							kind = TokenKind.PlusSign;
							count = 1;
							break;
						case '.':
						case '0':
						case '1':
						case '2':
						case '3':
						case '4':
						case '5':
						case '6':
						case '7':
						case '8':
						case '9':
							// A digit, or a period directly followed by a digit, starts a number;
							// e.g. .5 is a FloatNumber.
							if (((c >= '0') && (c <= '9')) || ((c == '.') && (data[s + 1] >= '0' && data[s + 1] <= '9')))
							{
								bool dotfound = false;
								if (c == '.') dotfound = true;
								ix = s;
								// Scans digits allowing one period; a period followed by another
								// period ends the number before it.
								for (ix = dotfound ? s + 1 : s; true; ix++)
								{
									if (data[ix] == '.' && dotfound == false)
									{
										if (data[ix + 1] == '.')
											break;
										dotfound = true;
									}
									else if (data[ix] < '0' || data[ix] > '9') break;
								}

								// An exponent marks the number as float; e.g. 1e5 scans as one
								// FloatNumber with text 1e5.
								if (data[ix] == 'E' || data[ix] == 'e')
								{
									dotfound = true;
									ix++;
									while (data[ix] >= '0' && data[ix] <= '9') ix++;
								}

								if (dotfound == true) kind = TokenKind.FloatNumber;
								else kind = TokenKind.IntNumber;
								count = ix - s;
							}
							else if (data[s + 1] == '.')
							{
								kind = TokenKind.DoublePeriod;
								count = 1;
							}
							else
							{
								// A lone period, such as the one between a table and a column
								// name.
								kind = TokenKind.Period;
								count = 1;
							}

							break;
						case '/':
							kind = TokenKind.Solidus;
							count = 1;
							break;
						case ';':
							kind = TokenKind.Semicolon;
							count = 1;
							break;
						case '_':
							kind = TokenKind.Underscore;
							count = 1;
							break;
						case '?':
							kind = TokenKind.QuestionMark;
							count = 1;
							break;
						// < followed by = or > forms a two-character operator; <> is NotEquals.
						case '<':
							if (data[s + 1] == '=')
							{
								kind = TokenKind.LessThanOrEquals;
								count = 2;
							}
							else if (data[s + 1] == '>')
							{
								kind = TokenKind.NotEquals;
								count = 2;
							}
							else
							{
								kind = TokenKind.LessThan;
								count = 1;
							}

							break;
						case '=':
							kind = TokenKind.Equals;
							count = 1;
							break;
						case '>':
							if (data[s + 1] == '=')
							{
								kind = TokenKind.GreaterThanOrEquals;
								count = 2;
							}
							else
							{
								kind = TokenKind.GreaterThan;
								count = 1;
							}

							break;
						// -- starts a comment running to the end of the line, line break included,
						// which is why row is advanced here rather than in a following whitespace
						// token.
						case '-':
							if (data[s + 1] == '-')
							{
								ix = s + 2;
								while (data[ix] != 0 && data[ix] != '\r' && data[ix] != '\n') ix++;
								//if not terminated we have a \0 at the end
								if (data[ix] == 0) ix--;
								// CR LF is taken as one break, so both characters belong to the
								// comment.
								if (data[ix] == '\r' && data[ix + 1] == '\n') ix++;
								ix++;
								//make a new line!
								row++;
								col2 = ix + 1;
								kind = TokenKind.Comment;
								count = ix - s;
							}
							else
							{
								kind = TokenKind.MinusSign;
								count = 1;
							}
							break;
						// The first NUL ends parsing with an EOF token whose Value is null; a NUL
						// inside the input ends it there too.
						case '\0': /* end of file */
							t = new Token(t.Row, t.Column, TokenKind.EOF, t.Value);
							fTokens.Add(t);
							return;
						// Any other character, e.g. $ or #, is a lexical error reported with the
						// row and column of its token.
						default:
							throw new SqlParserException(t.Row, t.Column,
								string.Format("Invalid char \"{0}\" found", c));
					}
				}

				// Token text is the exact source slice, so quotes, brackets and escape pairs stay
				// as written.
				t = new Token(t.Row, t.Column, kind, new string(data, s, count));
				fTokens.Add(t);
				s += count;
			} while (kind != TokenKind.EOF);
		}

		/// <summary>
		/// Case-insensitive binary search for the word data[index, index+length) in fKeywords;
		/// returns the keyword's kind, or Identifier if none matches.
		/// </summary>
		private static TokenKind CheckReserved(char[] data, int index, int length)
		{
			// First letters are compared before the rest, which orders entries the same way as
			// comparing whole strings.
			char c = fUpTable[data[index]];
			int min = 0, max = fKeywords.Length - 1;
			while (min <= max)
			{
				int dif = 0;
				// >> binds looser than +, so this is (min + max) / 2.
				int k = min + max >> 1;
				RTToken keyword = fKeywords[k];
				if (keyword.ValueChars[0] == c)
				{
					int i = index + 1;
					// Compares the remaining characters upper-cased; if the keyword runs out
					// first, the loop stops and the lengths decide.
					for (int f = 1; f < length; f++)
					{
						if (f >= keyword.ValueChars.Length) break;
							//if not totally equal string is greater
						else if (keyword.ValueChars[f] > fUpTable[data[i]])
						{
							dif = -1;
							break;
						}
						else if (keyword.ValueChars[f] < fUpTable[data[i]])
						{
							dif = 1;
							break;
						}
						else i++;
					}

					// Equal prefixes compare by length; e.g. 'in' against IN gives 0 and matches,
					// while 'inner' against IN gives 1 and searches higher.
					if (dif == 0) dif = length.CompareTo(keyword.ValueChars.Length);
				}
				else if (keyword.ValueChars[0] > c)
					dif = -1;
				else dif = 1;
				if (dif == 0) return keyword.TokenKind;
				else if (dif > 0) min = k + 1;
				else max = k - 1;
			}

			return TokenKind.Identifier;
		}

		/// <summary>
		/// Index access independent of the cursor; the last index always holds the EOF token.
		/// </summary>
		public Token this[int I]
		{
			get { return this.fTokens[I]; }
		}

		public int Count
		{
			get { return fTokens.Count; }
		}

		/// <summary>
		/// Assigning back a value read earlier returns the cursor to that token.
		/// </summary>
		public int Current
		{
			get { return this.fCurrToken; }
			set { this.fCurrToken = value; }
		}

		/// <summary>
		/// Kind of the token under the cursor.
		/// </summary>
		public TokenKind Token
		{
			get { return this.fTokens[this.fCurrToken].Kind; }
		}

		public string Value
		{
			get { return this.fTokens[this.fCurrToken].Value; }
		}

		public int Row
		{
			get { return this.fTokens[this.fCurrToken].Row; }
		}

		public int Column
		{
			get { return this.fTokens[this.fCurrToken].Column; }
		}

		public void Next()
		{
			this.Next(true);
		}

		/// <summary>
		/// Moves one token forward, or to the next token that is neither whitespace nor a comment
		/// when skipWhitespace is true; past the end it stays on the last token, which is always
		/// EOF.
		/// </summary>
		public void Next(bool skipWhitespace)
		{
			int n = 1;
			while (true)
			{
				if ((this.fCurrToken + n) >= fTokens.Count)
				{
					this.fCurrToken = fTokens.Count - 1;
					break;
				}
				else if (!skipWhitespace || !fTokens[this.fCurrToken + n].IsWhitespace)
				{
					this.fCurrToken += n;
					break;
				}
				else n++;
			}
		}

		public void Back()
		{
			this.Back(true);
		}

		/// <summary>
		/// Mirror of Next; when nothing qualifies before the cursor it stops on token 0, even if
		/// that token is whitespace.
		/// </summary>
		public void Back(bool skipWhitespace)
		{
			int i = 1;
			while (true)
			{
				if ((this.fCurrToken - i) < 0)
				{
					this.fCurrToken = 0;
					break;
				}
				else if (!skipWhitespace || !fTokens[this.fCurrToken - i].IsWhitespace)
				{
					this.fCurrToken -= i;
					break;
				}
				else i++;
			}
		}

#pragma warning restore 1591 // XmlComment

	}
}
