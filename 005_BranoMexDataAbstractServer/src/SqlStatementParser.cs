/*
 * Hand-written scanner that splits expression text into tokens one at a time. SetSource pads the
 * text with NUL characters and reads the first token, and each Next call moves past the current
 * token. Next keeps calling ParseToken until it gets something other than whitespace or a comment,
 * and it updates the row and column as it goes. Subclasses can turn words into keyword tokens by
 * overriding GetTokenForKeyword. Callers read CurrentToken and OriginalToken, and they can move
 * back to an earlier spot through CurrentTokenPosition. Scan errors end the token stream with EOF
 * and are passed to ParserErrorCallback.
 */
using System;
using System.Data.Common;

namespace BranoMex.DataAbstract.Server
{
	class SqlStatementParser
	{
		#region Basic properties
		private Int32 _row;
		private Int32 _column;

		/// <summary>
		/// Index of the last line-break character seen. Column is _position minus this value, and
		/// SetSource sets it to -1, so the first character of the text is column 1.
		/// </summary>
		private Int32 _lastLineBreakPosition;

		private char[] _source;
		private Int32 _position;
		/// <summary>
		/// Length of the current token. Next adds it to _position to step past the token before it
		/// scans again.
		/// </summary>
		private UInt32 _tokenLength;

		private Token _token;
		private string _tokenName;    // Token converted to upper case to be case insensitive
		private string _tokenOriginal;
		#endregion
		
		#region Implementation
		/// <summary>
		/// Classifies the character at _position, then sets _token and _tokenLength without moving
		/// _position. Lookahead such as _source[pos + 2] or _source[end + 1] depends on the NUL
		/// padding that SetSource adds. Comments and whitespace that hold line breaks update _row
		/// and _lastLineBreakPosition here.
		/// </summary>
		ParserErrorKind ParseToken()
		{
			var result = ParserErrorKind.NoError;

			// Read Token
			Int32 pos = _position;
			Int32 end;
			
			switch(_source[pos])
			{
				case 'a' :
				case 'A' :
				case 'b' :
				case 'B' :
				case 'c' :
				case 'C' :
				case 'd' :
				case 'D' :
				case 'e' :
				case 'E' :
				case 'f' :
				case 'F' :
				case 'g' :
				case 'G' :
				case 'h' :
				case 'H' :
				case 'i' :
				case 'I' :
				case 'j' :
				case 'J' :
				case 'k' :
				case 'K' :
				case 'l' :
				case 'L' :
				case 'm' :
				case 'M' :
				case 'n' :
				case 'N' :
				case 'o' :
				case 'O' :
				case 'p' :
				case 'P' :
				case 'q' :
				case 'Q' :
				case 'r' :
				case 'R' :
				case 's' :
				case 'S' :
				case 't' :
				case 'T' :
				case 'u' :
				case 'U' :
				case 'v' :
				case 'V' :
				case 'w' :
				case 'W' :
				case 'x' :
				case 'X' :
				case 'y' :
				case 'Y' :
				case 'z' :
				case 'Z' :
				case '_' :
				{
					// Identifiers start with an ASCII letter or '_' and go on through letters,
					// digits and '_'. A letter outside ASCII falls to the default case and is
					// reported as a syntax error.
					for(end = pos + 1; 
							(_source[end] == '_') ||
							(( _source[end] >= '0') && (_source[end] <= '9') ) ||
							(( _source[end] >= 'a') && (_source[end] <= 'z') ) ||
							(( _source[end] >= 'A') && (_source[end] <= 'Z') ); end++ )
					{
						// nothing
					}
					_tokenLength = (UInt32) (end - pos);

					// Find next token in table
					_token = this.GetTokenForKeyword(this.GetToken());
				} break;
				case '0' :
				case '1' :
				case '2' :
				case '3' :
				case '4' :
				case '5' :
				case '6' :
				case '7' :
				case '8' :
				case '9' :
				{
					bool isFloat = false;
					// Takes digits with at most one '.'. For example, "1.5 " goes '1', then '.'
					// (isFloat is set), then '5', and stops at the space, giving a Float of length
					// 3. "12" gives an Integer of length 2.
					for(end = pos; ; end++)
					{
						bool numberChar = (_source[end] >= '0') && (_source[end] <= '9');
						if (numberChar)
							continue;
						if (_source[end] == '.' && !isFloat)
						{
							// A '.' followed by a second '.' ends the number without being taken,
							// so "1..2" scans as the Integer "1".
							if (_source[end + 1] == '.') break;
							else
							{
								isFloat = true;
								continue;
							}
						}
						break;
					}

					_token = isFloat ? Token.Float : Token.Integer;
					_tokenLength = (UInt32) (end - pos);
				} break;
				// A string runs from the opening quote to the next single quote on the same line.
				// The quotes stay in the token, and WhereParser strips them later.
				case '\'':
					// Find end of string
					for(end = pos + 1;
						( _source[end] != 0 ) && ( _source[end] != '\r' ) && ( _source[end] != '\n' ) && ( _source[end] != '\''); )
					{
						end++;
						// A pair of quotes inside the string is an escaped quote and is skipped as
						// a unit. For example, in 'a''b' the scan passes the pair and stops on the
						// final quote, so the length is 6.
						while ( (_source[end] == '\'') && (_source[end + 1] == '\'') )
							end = end + 2;
					}

					if ( _source[end] == '\'' )
						_token = Token.String;
					else
					{
						// String not ending on same line
						_token = Token.String;
						// If a NUL or a line break comes before the closing quote, the result is
						// StringError, and Next then ends the stream.
						result = ParserErrorKind.StringError;
					}
					// end + 1 because we need to skip the end string char too
					_tokenLength = (UInt32) (end - pos + 1);
					break;
				case '=' :
					_token = Token.Equal;
					_tokenLength = 1;
					break;
				case '>' :
					if (_source[pos + 1] == '=')
					{
						_token = Token.GreaterOrEqual;
						_tokenLength = 2;
					}
					else
					{
						_token = Token.Greater;
						_tokenLength = 1;
					}
					break;
				case '<' :
					if ( _source[pos + 1] == '=' )
					{
						_token = Token.LessOrEqual;
						_tokenLength = 2;
					}
					else if ( _source[pos + 1] == '>' )
					{
						_token = Token.NotEqual;
						_tokenLength = 2;
					}
					else
					{
						_token = Token.Less;
						_tokenLength = 1;
					}
					break;
				case ')' :
                	_token = Token.CloseRound;
					_tokenLength = 1;
					break;
				case '(' :
					// "(*" opens a block comment, but "(*)" stays an OpenRound, so text such as
					// count(*) still yields '(' '*' ')'.
					if ((_source[pos + 1] == '*') && (_source[pos + 2] != ')'))
					{
						// Find end of comment block
						for(end = pos + 1; _source[end] != 0; end++)
						{
							if ( _source[end] == '\r' )
							{
								if (_source[end + 1] == '\n')
									end++;

								_lastLineBreakPosition = end;
								_row++;
							}
							else if ( _source[end] == '\n' )
							{
								_lastLineBreakPosition = end;
								_row++;
							}
							if ( (_source[end] == '*') && (_source[end + 1] == ')') )
								break;
						}
						// If the text ends before "*)" is found, the comment is reported as a
						// CommentError.
						if ( _source[end] == 0 )
						{
							_token = Token.Comment;
							result = ParserErrorKind.CommentError;
						}
						else
						{
							// end + 2 because we need to skip the end comment chars too
							_token = Token.Comment;
							end = end + 2;
						}
						_tokenLength = (UInt32) (end - pos);
					}
					else
					{
						_token = Token.OpenRound;
						_tokenLength = 1;	
					}
					break;
				// Square brackets produce the same tokens as round ones, so "[x]" parses exactly
				// like "(x)".
				case '[':
					_token = Token.OpenRound;
					_tokenLength = 1;
					break;
				case ']':
					_token = Token.CloseRound;
					_tokenLength = 1;
					break;
				case ',' :
					_token = Token.Comma;
					_tokenLength = 1;
					break;
				case '.' :
					_token = Token.Period;
					_tokenLength = 1;
					break;
				case ';' :
					_token = Token.Semicolon;
					_tokenLength = 1;
					break;
				case ':' :
					if (_source[pos + 1] == '=')
					{
						_token = Token.Assignment;
						_tokenLength = 2;
					}
					else
					{
						_token = Token.Colon;
						_tokenLength = 1;
					}
					break;
				case '+' :
					_token = Token.Plus;
					_tokenLength = 1;
					break;
				case '-' :
					_token = Token.Minus;
					_tokenLength = 1;
					break;
				case '*' :
					_token = Token.Multiply;
					_tokenLength = 1;
					break;
				case '/' :
					if (_source[pos + 1] == '/')
					{
						// Find end of comment line
						for(end = pos + 1; ( _source[end] != 0 ) && ( _source[end] != '\r' ) && ( _source[end] != '\n' ); end++)
						{
							// nothing
						}
						if ( _source[end] == 0 )
						{
							// A line comment that runs into end of text ends there without error;
							// the step back keeps the NUL out of the token.
							_token = Token.Comment;
							end--;
						}
						else
						{
							if ((_source[end] == '\r' ) && (_source[end + 1] == '\n'))
								end++;
							
							_row++;
							_lastLineBreakPosition = end;
							_token = Token.Comment;
						}
						// end + 1 because we need to skip the end comment char too
						_tokenLength = (UInt32) (end - pos + 1);
					}
					else
					{
						_token = Token.Divide;
						_tokenLength = 1;
					}
					break;
				case ' ' :
				case '\t' :
				case '\r' :
				case '\n' :
					// Read white spaces
					for(end = pos; 
						(_source[end] == ' ') || (_source[end] == '\t' ) || (_source[end] == '\r' ) || (_source[end] == '\n' ); end++ )
					{
						if ( _source[end] == '\r' )
						{
							if (_source[end + 1] == '\n')
								end++;
					
							_lastLineBreakPosition = end;
							_row++;
						}
						else if ( _source[end] == '\n' )
						{
							_lastLineBreakPosition = end;
							_row++;
						}
					}
					_token = Token.Whitespace;
					_tokenLength = (UInt32) (end - pos);
					break;
				case '{' :
					// Find end comment.
					for(end = pos + 1; ( _source[end] != 0 ) && ( _source[end] != '}' ); end++)
					{
						if ( _source[end] == '\r' )
						{
							if (_source[end + 1] == '\n')
								end++;

							_lastLineBreakPosition = end;
							_row++;
						}
						else if ( _source[end] == '\n' )
						{
							_lastLineBreakPosition = end;
							_row++;
						}
					}
					if ( _source[end] == 0 )
					{
						_token = Token.Comment;
						result = ParserErrorKind.CommentError;
					}
					else
						_token = Token.Comment;
					// end + 1 because we need to skip the end comment char too
					_tokenLength = (UInt32) (end - pos + 1);
					break;
					
				// The NUL padding acts as end of text. With a length of 0, later Next calls keep
				// returning EOF.
				case (char)0:
					_token = Token.EOF;
					_tokenLength = 0;
					break;
				// Any other character is reported as a SyntaxError with a length of 1.
				default :
					_token = Token.Comment;
					_tokenLength = 1;
					result = ParserErrorKind.SyntaxError;
					break;
			}
			return result;
		}

		/// <summary>
		/// Copies the _tokenLength characters that start at _position into a new string. Call it
		/// only after ParseToken has set the length.
		/// </summary>
		string GetToken()
		{
			char[] chars = new char[_tokenLength];
			for(Int32 i = 0, j = (Int32)_tokenLength - 1; i <= j; i++)
				chars[i] = _source[_position + i];
			return new string(chars);
		}
		
		protected virtual Token GetTokenForKeyword(string keyword)
		{
			return Token.Identifier;
		}

		#endregion

		#region public properties
		/// <summary>
		/// Setting this value lets a caller move back. It sets the length to 0 so that Next scans
		/// again exactly at the given index. WhereParser uses this to undo a NOT it read too early.
		/// </summary>
		public int CurrentTokenPosition
		{
			get { return _position; }
			set
			{
				_position = value;

				_tokenLength = 0;
				Next();
			}
		}

		public Token CurrentToken
		{
			get { return _token; }
		}

		public string CurrentTokenName
		{
			get { return _tokenName; }
		}

		public string OriginalToken
		{
			get { return _tokenOriginal; }
		}

		public int Row
		{
			get { return _row; }
		}

		public int Column
		{
			get { return _column; }
		}

		private Action<ParserErrorKind> _parserErrorCallback;
		public Action<ParserErrorKind> ParserErrorCallback
		{
			get { return _parserErrorCallback; }
			set { _parserErrorCallback = value; }
		}
		#endregion
		
		#region public methods
		
		public void SetSource(string source)
		{
			// Source should be ended with minimum one char
			_source = (source + "\0\0\0\0").ToCharArray();
			_tokenLength = 0;
			_position = 0;
			_row = 1;
			_lastLineBreakPosition = -1;
			_token = Token.EOF;
			Next();
		}

		/// <summary>
		/// Moves to the next meaningful token and fills CurrentTokenName and OriginalToken for it.
		/// Identifiers get an upper-case name, literals keep their text as it is, and other tokens
		/// get empty strings.
		/// </summary>
		public void Next()
		{
			if (_source == null)
			{
				_tokenLength = 0;
				_position = 0;
				_row = 1;
				_lastLineBreakPosition = 0;
				_token = Token.EOF;
				return;
			}
			for(;;)
			{
				// The first step after SetSource adds a length of 0, so scanning starts at index
				// 0.
				_position += (Int32) _tokenLength;

				ParserErrorKind result = this.ParseToken();
				// A scan error turns the current token into EOF and clears its text, so a parser
				// that is reading tokens stops at the failure point. The callback is invoked only
				// if one is set.
				if (result != ParserErrorKind.NoError)
				{
					_tokenLength = 0;
					_token = Token.EOF;
					_tokenName = "";
					_tokenOriginal = "";
					_column = _position - _lastLineBreakPosition;
					_parserErrorCallback?.Invoke(result);
					return;
				}

				// Whitespace and comments are never returned, so the loop keeps going to the next
				// token.
				if ( ( _token == Token.Whitespace ) || ( _token == Token.Comment ) )
					continue;

				if ( _token == Token.Identifier )
				{
					_tokenOriginal = GetToken();
					_tokenName = _tokenOriginal.ToUpperInvariant();
				}
				else if ( ( _token == Token.Integer ) || ( _token == Token.Float ) || ( _token == Token.String ) )
				{
					_tokenOriginal = GetToken();
					_tokenName = _tokenOriginal;
				}
				else
				{
					_tokenOriginal = "";
					_tokenName = "";
				}

				break;
			}
			// For example, with a line break at index 5, a token at index 8 gets column 3.
			_column = _position - _lastLineBreakPosition;
		}

		#endregion
	}
}
