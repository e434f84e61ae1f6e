/*
 * Breaks SQL text into tokens once, at construction, and then works as a cursor over them. The
 * constructor pads the text with NUL characters. Parse then walks it character by character: it
 * picks each token's kind from its first character, records the row and column where the token
 * starts, and keeps whitespace and comments as tokens of their own. The first NUL produces the
 * closing EOF token. Words are checked against a sorted keyword table through a case-folding
 * lookup. Next and Back move the current index, optionally skipping tokens whose IsWhitespace is
 * true, and the Tok properties read the token at that index.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BranoMex.DataAbstract.Server.Sql {
    public class Tokenizer {
        /// <summary>
        /// Must stay sorted by the ordinal order of the upper-case spellings, because CheckReserved
        /// searches it by halving. Since '_' sorts after the letters, CHARACTER_LENGTH comes before
        /// CHAR_LENGTH. A shorter word comes before a longer word that begins with it, as OR comes
        /// before ORDER. A word added out of order can make lookups miss it and its neighbours.
        /// </summary>
        static RTToken[] fKeywords; // This array must be sorted
        /// <summary>
        /// Case-folding table for the 128 ASCII codes. Each entry maps to itself, except a to z,
        /// which map to A to Z. Only CheckReserved reads it, and only for words with no character
        /// above 127, so the index always stays in range.
        /// </summary>
        static Char[] fUpTable;


        /// <summary>
        /// Filled once by Parse. It holds every token, including whitespace and comments, and its
        /// last entry is the EOF token.
        /// </summary>
        List<Token> fTokens;
        /// <summary>
        /// Starts at 0, the first token. Next and Back keep it within 0 to Count - 1; the Current
        /// setter does not.
        /// </summary>
        Int32 fn; // Current offset in tokens array

        /// <summary>
        /// Runs once for the type before first use, so every instance shares the keyword table and
        /// the case table.
        /// </summary>
        static Tokenizer() {
            fKeywords = Tokenizer.GetKeywords();
            fUpTable = new Char[128];
            for (int i = 0; i <= 127; i++)
                fUpTable[i] = (Char)i;
            // Moves a to z onto A to Z. For example, 'q' is 16 places after 'a', so it maps to 'A'
            // + 16, which is 'Q'.
            for (int i = (int)'a'; i <= (int)'z'; i++)
                fUpTable[i] = (Char)((int)'A' + i - 97);
        }

        static RTToken[] GetKeywords() {
            // The capacity matches the 66 entries added below.
            List<RTToken> list = new List<RTToken>(66);
            list.Add(new RTToken(TokenKind.All, "ALL"));
            list.Add(new RTToken(TokenKind.And, "AND"));
            list.Add(new RTToken(TokenKind.As, "AS"));
            list.Add(new RTToken(TokenKind.Asc, "ASC"));
            list.Add(new RTToken(TokenKind.Avg, "AVG"));
            list.Add(new RTToken(TokenKind.Between, "BETWEEN"));
            list.Add(new RTToken(TokenKind.BitLength, "BIT_LENGTH"));
            list.Add(new RTToken(TokenKind.Both, "BOTH"));
            list.Add(new RTToken(TokenKind.By, "BY"));
            list.Add(new RTToken(TokenKind.Cast, "CAST"));
            list.Add(new RTToken(TokenKind.CharacterLength, "CHARACTER_LENGTH"));
            list.Add(new RTToken(TokenKind.CharLength, "CHAR_LENGTH"));
            list.Add(new RTToken(TokenKind.Corresponding, "CORRESPONDING"));
            list.Add(new RTToken(TokenKind.Count, "COUNT"));
            list.Add(new RTToken(TokenKind.CurrentDate, "CURRENT_DATE"));
            list.Add(new RTToken(TokenKind.CurrentTime, "CURRENT_TIME"));
            list.Add(new RTToken(TokenKind.CurrentTimestamp, "CURRENT_TIMESTAMP"));
            list.Add(new RTToken(TokenKind.Delete, "DELETE"));
            list.Add(new RTToken(TokenKind.Desc, "DESC"));
            list.Add(new RTToken(TokenKind.Distinct, "DISTINCT"));
            list.Add(new RTToken(TokenKind.Except, "EXCEPT"));
            list.Add(new RTToken(TokenKind.Exists, "EXISTS"));
            list.Add(new RTToken(TokenKind.False, "FALSE"));
            list.Add(new RTToken(TokenKind.For, "FOR"));
            list.Add(new RTToken(TokenKind.From, "FROM"));
            list.Add(new RTToken(TokenKind.Full, "FULL"));
            list.Add(new RTToken(TokenKind.Group, "GROUP"));
            list.Add(new RTToken(TokenKind.Having, "HAVING"));
            list.Add(new RTToken(TokenKind.In, "IN"));
            list.Add(new RTToken(TokenKind.Inner, "INNER"));
            list.Add(new RTToken(TokenKind.Insert, "INSERT"));
            list.Add(new RTToken(TokenKind.Intersect, "INTERSECT"));
            list.Add(new RTToken(TokenKind.Into, "INTO"));
            list.Add(new RTToken(TokenKind.Is, "IS"));
            list.Add(new RTToken(TokenKind.Join, "JOIN"));
            list.Add(new RTToken(TokenKind.Leading, "LEADING"));
            list.Add(new RTToken(TokenKind.Left, "LEFT"));
            list.Add(new RTToken(TokenKind.Like, "LIKE"));
            list.Add(new RTToken(TokenKind.Lower, "LOWER"));
            list.Add(new RTToken(TokenKind.Max, "MAX"));
            list.Add(new RTToken(TokenKind.Min, "MIN"));
            list.Add(new RTToken(TokenKind.Natural, "NATURAL"));
            list.Add(new RTToken(TokenKind.Not, "NOT"));
            list.Add(new RTToken(TokenKind.Null, "NULL"));
            list.Add(new RTToken(TokenKind.OctetLength, "OCTET_LENGTH"));
            list.Add(new RTToken(TokenKind.On, "ON"));
            list.Add(new RTToken(TokenKind.Or, "OR"));
            list.Add(new RTToken(TokenKind.Order, "ORDER"));
            list.Add(new RTToken(TokenKind.Outer, "OUTER"));
            list.Add(new RTToken(TokenKind.Over, "OVER"));
            list.Add(new RTToken(TokenKind.Right, "RIGHT"));
            list.Add(new RTToken(TokenKind.Select, "SELECT"));
            list.Add(new RTToken(TokenKind.Set, "SET"));
            list.Add(new RTToken(TokenKind.Skip, "SKIP"));
            list.Add(new RTToken(TokenKind.Substring, "SUBSTRING"));
            list.Add(new RTToken(TokenKind.Sum, "SUM"));
            list.Add(new RTToken(TokenKind.Top, "TOP"));
            list.Add(new RTToken(TokenKind.Trailing, "TRAILING"));
            list.Add(new RTToken(TokenKind.Trim, "TRIM"));
            list.Add(new RTToken(TokenKind.True, "TRUE"));
            list.Add(new RTToken(TokenKind.Union, "UNION"));
            list.Add(new RTToken(TokenKind.Unknown, "UNKNOWN"));
            list.Add(new RTToken(TokenKind.Update, "UPDATE"));
            list.Add(new RTToken(TokenKind.Upper, "UPPER"));
            list.Add(new RTToken(TokenKind.Values, "VALUES"));
            list.Add(new RTToken(TokenKind.Where, "WHERE"));

            return list.ToArray();
        }

        /// <summary>
        /// Makes one pass over data. Each round builds one token at the current row and column,
        /// picks its kind and length from the character at i, stores that slice of text as the
        /// token's value, and moves i forward by the length. Every branch uses at least one
        /// character, so the loop always moves forward. It ends by returning right after it adds
        /// the EOF token for the first NUL. An unclosed quoted token or an unknown character throws
        /// ParserException.
        /// </summary>
        void Parse(Char[] data) {
            Int32 length, offset;
            // 0 means a plain string, 1 binary, 2 hex and 3 national. A prefix letter sets it, and
            // it goes back to 0 when the quoted token after that prefix ends.
            Int32 strType = 0;
            TokenKind kind;

            // Rows count from 1; every CR, LF or CRLF pair inside a scanned token adds one.
            Int32 row = 1; // Starting row is 1
            // Offset of the first character of the current line, so a token's column is i - rOff +
            // 1. At i = 0 that gives column 1.
            Int32 rOff = 0;
            Int32 i = 0; // Offset in source
            do {
                // Created before any prefix letter is skipped. For N'abc', the token's column
                // points at the N, but its value is taken from the moved i, so it is 'abc' with
                // its quotes and without the N.
                Token tok = new Token(row, i - rOff + 1, TokenKind.EOF, null);

                Char ch = data[i];
                // Reading data[i + 1] never leaves the array, because i never moves past the first
                // padding NUL. A b, x or n in either case right before a quote marks a typed
                // string: i moves onto the quote and the string branch below picks the kind. Any
                // other letter before a quote stays a word, so a'x' gives the identifier a and
                // then a string.
                if (data[i + 1] == '\'') {
                    // A string typed
                    if (ch == 'b' || ch == 'B') {
                        i++;
                        strType = 1; // binary string
                    } else if (ch == 'x' || ch == 'X') {
                        i++;
                        strType = 2; // hex string
                    } else if (ch == 'n' || ch == 'N') {
                        i++;
                        strType = 3; // NCHAR string
                    }
                    ch = data[i];
                }
                // A word starts with an ASCII letter, an underscore, or any character above 127
                // except U+00A0, which is handled as whitespace.
                if (ch >= 'A' && ch <= 'Z' || ch >= 'a' && ch <= 'z' || ch == '_' || ch > 127 && ch != 160) {
                    // This is either an identifier or a keyword
                    Int32 tOff = i; // Temp offset
                    Boolean isIdentifier = false;
                    // Later characters may also be digits or '-', so my-table and t1 each come out
                    // as a single token. A '-' between letters with no spaces around it therefore
                    // does not become a minus sign.
                    while (data[tOff] >= 'A' && data[tOff] <= 'Z' || data[tOff] >= 'a' && data[tOff] <= 'z' || data[tOff] >= '0' && data[tOff] <= '9' || data[tOff] == '-' || data[tOff] == '_' || data[tOff] > 127 && data[tOff] != 160) {
                        if (data[tOff] > 127) {
                            // Any character above 127 makes the word a plain identifier, so the
                            // keyword search is skipped.
                            isIdentifier = true;
                        }
                        tOff++;
                    }
                    length = tOff - i;
                    if (isIdentifier) {
                        kind = TokenKind.Identifier;
                    } else {
                        // Returns the keyword's kind for a reserved word in any letter case, and
                        // Identifier otherwise.
                        kind = CheckReserved(data, i, length);
                    }
                } else {
                    switch (ch) {
                        // Double-quoted identifier. The scan runs to the closing quote, and each
                        // CR, LF or CRLF counts as one line break. A doubled quote after the first
                        // character is skipped as an escaped quote, so "a""b" is one token of 6
                        // characters. The value keeps the quotes.
                        case '"': { // Identifier
                                                  offset = i + 1;
                                                  // A NUL stops the scan, so a missing closing quote
                                                  // runs into the padding and throws.
                                                  while (data[offset] != 0 && data[offset] != '"') {
                                                      if (data[offset] == '\r') {
                                                          if (data[offset + 1] == '\n')
                                                              offset++;
                                                          rOff = offset + 1;
                                                          row++;
                                                      } else if (data[offset] == '\n') {
                                                          rOff = offset + 1;
                                                          row++;
                                                      }

                                                      offset++;
                                                      while (data[offset] == '"' && data[offset + 1] == '"') {
                                                          offset += 2;
                                                      }
                                                  }
                                                  // Reaching the closing quote makes the token an
                                                  // IdentifierString and clears any prefix type.
                                                  if (data[offset] == '"') {
                                                      kind = TokenKind.IdentifierString;
                                                      strType = 0;
                                                  } else {
                                                      throw new ParserException("string never closed");
                                                  }
                                                  length = offset - i + 1;
                                                  break;
                                              }
                        // Bracketed identifier. The first ']' always closes it and there is no
                        // escape, so [a]]b] gives [a], then a RightBracket, then the identifier b,
                        // then another RightBracket.
                        case '[': { // Identifier, skol version
                                                  offset = i + 1;
                                                  while (data[offset] != 0 && data[offset] != ']') {
                                                      if (data[offset] == '\r') {
                                                          if (data[offset + 1] == '\n')
                                                              offset++;
                                                          rOff = offset + 1;
                                                          row++;
                                                      } else if (data[offset] == '\n') {
                                                          rOff = offset + 1;
                                                          row++;
                                                      }
                                                      offset++;
                                                  }
                                                  if (data[offset] == ']') {
                                                      kind = TokenKind.IdentifierString;
                                                      strType = 0;
                                                  } else {
                                                      throw new ParserException("string never closed");
                                                  }
                                                  length = offset - i + 1;
                                                  break;
                                              }
                        // Single-quoted string that uses doubled quotes as escapes. The value
                        // keeps the quotes and escapes exactly as written.
                        case '\'': { // String type token
                                                  offset = i + 1;
                                                  // Handles a doubled quote right after the opening
                                                  // one, because the loop below only checks for
                                                  // doubled quotes after it has moved past a
                                                  // character. So '''a' is one string of 5 characters.
                                                  while (data[offset] == '\'' && data[offset + 1] == '\'') {
                                                      offset += 2;
                                                  }
                                                  while (data[offset] != 0 && data[offset] != '\'') {
                                                      if (data[offset] == '\r') {
                                                          if (data[offset + 1] == '\n')
                                                              offset++;
                                                          rOff = offset + 1;
                                                          row++;
                                                      } else if (data[offset] == '\n') {
                                                          rOff = offset + 1;
                                                          row++;
                                                      }

                                                      offset++;
                                                      while (data[offset] == '\'' && data[offset + 1] == '\'') {
                                                          offset += 2;
                                                      }
                                                  }
                                                  if (data[offset] == '\'') {
                                                      // The prefix read before the quote picks the kind:
                                                      // B'…' gives BitNumber, X'…' gives HexNumber, N'…'
                                                      // gives NationalString, and anything else gives
                                                      // String.
                                                      switch (strType) {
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
                                                      // Cleared so that the prefix does not carry over to
                                                      // a later string.
                                                      strType = 0;
                                                  } else {
                                                      throw new ParserException("string never closed");
                                                  }
                                                  length = offset - i + 1;
                                                  break;
                                              }
                        case ',': {
                                                  kind = TokenKind.Comma;
                                                  length = 1;
                                                  break;
                                              }
                        case ';': {
                                                  kind = TokenKind.Semicolon;
                                                  length = 1;
                                                  break;
                                              }
                        // Parameter marker: ':' or '@' followed by either a double-quoted name
                        // with "" escapes, or a run of ASCII letters, digits, '-' and '_'. The
                        // value includes the marker; for example, in @id, the token is @id, 3
                        // characters long. A marker followed by anything else becomes a Parameter
                        // of 1 character on its own.
                        case ':':
                        case '@': {
                                                  offset = i + 1;
                                                  if (data[offset] == '"') {
                                                      // A Parameter with a special name
                                                      offset = i + 2;
                                                      while (data[offset] != 0 && data[offset] != '"') {
                                                          if (data[offset] == '\r') {
                                                              if (data[offset + 1] == '\n')
                                                                  offset++;
                                                              rOff = offset + 1;
                                                              row++;
                                                          } else if (data[offset] == '\n') {
                                                              rOff = offset + 1;
                                                              row++;
                                                          }

                                                          offset++;
                                                          while (data[offset] == '"' && data[offset + 1] == '"') {
                                                              offset += 2;
                                                          }
                                                      }
                                                      if (data[offset] == '"') {
                                                          kind = TokenKind.Parameter;
                                                          strType = 0;
                                                      } else {
                                                          throw new ParserException("string never closed");
                                                      }
                                                      length = offset - i + 1;
                                                  } else {
                                                      while (true) { // Find the end of this string
                                                          Char cx = data[offset];
                                                          if (!(cx == '-' || cx == '_' || cx >= 'A' && cx <= 'Z' || cx >= 'a' && cx <= 'z' || cx >= '0' && cx <= '9')) {
                                                              break;
                                                          }
                                                          offset++;
                                                      }
                                                      length = offset - i;
                                                      kind = TokenKind.Parameter;
                                                  }
                                                  break;
                                              }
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
                        case '9': {
                                                  // A digit, or a period followed by a digit, starts a
                                                  // number. A period followed by anything else becomes
                                                  // a punctuation token.
                                                  if (ch >= '0' && ch <= '9' || data[i + 1] >= '0' && data[i + 1] <= '9') {
                                                      Boolean isFloat = false;
                                                      offset = i;
                                                      if (ch == '.') {
                                                          // First character is a period
                                                          isFloat = true; // This is a float
                                                          offset++;
                                                      }
                                                      // Takes digits with at most one period, and that
                                                      // period makes the number a float. For example, 12.5
                                                      // and 12. both give FloatNumber, while a second
                                                      // period ends the number, so 1.2.3 gives 1.2 and
                                                      // then .3.
                                                      while (data[offset] >= '0' && data[offset] <= '9') {
                                                          offset++;
                                                          if (data[offset] == '.' && !isFloat) {
                                                              // A period followed by another period ends the
                                                              // number before the periods, so 1.. gives the
                                                              // IntNumber 1 first.
                                                              if (data[offset + 1] == '.')
                                                                  break;
                                                              isFloat = true;
                                                              offset++;
                                                          }
                                                      }

                                                      // An E or e after the digits makes the number a
                                                      // float and takes the digits after it, so 3e10 is
                                                      // one FloatNumber.
                                                      if (data[offset] == 'E' || data[offset] == 'e') {
                                                          isFloat = true;

                                                          ++offset;
                                                          while (data[offset] >= '0' && data[offset] <= '9') {
                                                              offset++;
                                                          }
                                                      }
                                                      if (isFloat)
                                                          kind = TokenKind.FloatNumber;
                                                      else
                                                          kind = TokenKind.IntNumber;
                                                      length = offset - i;
                                                  } else if (data[i + 1] == '.') {
                                                      kind = TokenKind.DoublePeriod;
                                                      length = 1;
                                                  } else {
                                                      kind = TokenKind.Period;
                                                      length = 1;
                                                  }
                                                  break;
                                              }
                        case '&': {
                                                  kind = TokenKind.Ampersand;
                                                  length = 1;
                                                  break;
                                              }
                        case '_': {
                                                  kind = TokenKind.Underscore;
                                                  length = 1;
                                                  break;
                                              }
                        case '?': {
                                                  kind = TokenKind.QuestionMark;
                                                  length = 1;
                                                  break;
                                              }
                        case '(': {
                                                  kind = TokenKind.LeftParenthesis;
                                                  length = 1;
                                                  break;
                                              }
                        case ')': {
                                                  kind = TokenKind.RightParenthesis;
                                                  length = 1;
                                                  break;
                                              }
                        case '^': {
                                                  kind = TokenKind.Circumflex;
                                                  length = 1;
                                                  break;
                                              }
                        case '|': {
                                                  // Two bars make the concatenation operator; a single
                                                  // bar is VerticalBar.
                                                  if (data[i + 1] == '|') {
                                                      kind = TokenKind.ConcatenationOperator;
                                                      length = 2;
                                                  } else {
                                                      kind = TokenKind.VerticalBar;
                                                      length = 1;
                                                  }
                                                  break;
                                              }
                        case '=': {
                                                  kind = TokenKind.Equals;
                                                  length = 1;
                                                  break;
                                              }
                        case '<': {
                                                  // Looks at the next character so that <= and <> are
                                                  // read as single tokens of two characters before
                                                  // falling back to <.
                                                  if (data[i + 1] == '=') {
                                                      kind = TokenKind.LessThanOrEquals;
                                                      length = 2;
                                                  } else if (data[i + 1] == '>') {
                                                      kind = TokenKind.NotEquals;
                                                      length = 2;
                                                  } else {
                                                      kind = TokenKind.LessThan;
                                                      length = 1;
                                                  }
                                                  break;
                                              }
                        case '>': {
                                                  if (data[i + 1] == '=') {
                                                      kind = TokenKind.GreaterThanOrEquals;
                                                      length = 2;
                                                  } else {
                                                      kind = TokenKind.GreaterThan;
                                                      length = 1;
                                                  }
                                                  break;
                                              }
                        case '*': {
                                                  kind = TokenKind.Asterisk;
                                                  length = 1;
                                                  break;
                                              }
                        case '/': {
                                                  kind = TokenKind.Solidus;
                                                  length = 1;
                                                  break;
                                              }
                        case '%': {
                                                  kind = TokenKind.Percent;
                                                  length = 1;
                                                  break;
                                              }
                        case '-': {
                                                  // Two dashes start a comment that runs to the end of
                                                  // the line. The CR, LF or CRLF that ends it belongs
                                                  // to the comment token, and the row count moves on.
                                                  if (data[i + 1] == '-') { // Comment
                                                      offset = i + 2;
                                                      while (data[offset] != 0 && data[offset] != '\r' && data[offset] != '\n') {
                                                          offset++;
                                                      }
                                                      // At the end of the input, the offset steps back one
                                                      // so that the increment below lands on the NUL,
                                                      // which the next round turns into EOF. For example,
                                                      // --x at the very end is a comment of 3 characters.
                                                      if (data[offset] == 0)
                                                          offset--;
                                                      if (data[offset] == '\r' && data[offset + 1] == '\n') {
                                                          offset++;
                                                      }
                                                      offset++;
                                                      ++row;
                                                      rOff = offset + 1;
                                                      kind = TokenKind.Comment;
                                                      length = offset - i;
                                                  } else {
                                                      kind = TokenKind.MinusSign;
                                                      length = 1;
                                                  }
                                                  break;
                                              }
                        case '+': {
                                                  kind = TokenKind.PlusSign;
                                                  length = 1;
                                                  break;
                                              }
                        case ']': {
                                                  kind = TokenKind.RightBracket;
                                                  length = 1;
                                                  break;
                                              }
                        case '\t':
                        case '\n': // Newline
                        case '\r':
                        case ' ':
                        // A run of tabs, LFs, CRs and spaces becomes one token, and line breaks
                        // are counted along the way. U+00A0 can only open a run: it is used up
                        // first, but the loop does not take it, so each non-breaking space starts
                        // a new token. For example, a non-breaking space, a space and another
                        // non-breaking space give two tokens.
                        case '\u00A0': {
                                                  kind = TokenKind.Whitespace;
                                                  offset = ch == '\u00A0' ? i + 1 : i;
                                                  while (data[offset] == '\t' || data[offset] == '\n' || data[offset] == '\r' || data[offset] == ' ') {
                                                      if (data[offset] == '\r') {
                                                          if (data[offset + 1] == '\n') {
                                                              offset++;
                                                          }
                                                          rOff = offset + 1;
                                                          row++;
                                                      } else if (data[offset] == '\n') {
                                                          rOff = offset + 1;
                                                          row++;
                                                      }

                                                      offset++;
                                                  }
                                                  kind = TokenKind.Whitespace;
                                                  length = offset - i;
                                                  break;
                                              }
                        // The first NUL ends tokenizing, whether it is padding or a NUL inside the
                        // input, so any text after a NUL in the input is ignored.
                        case '\0': {
                                                  tok.Kind = TokenKind.EOF;
                                                  fTokens.Add(tok);
                                                  return;
                                              }
                        default: {
                                                  // Any character not handled above, such as '!' or
                                                  // '{', throws and reports the row and column where
                                                  // the token would have started.
                                                  throw new ParserException(String.Format("Invalid char \"{0}\" at row {1} col {2}", ch, tok.Row, tok.Column));
                                              }
                    } // switch
                }

                tok.Kind = kind;
                // The value is the raw source text of the token, so quotes, escapes and letter
                // case stay as written.
                tok.Value = new String(data, i, length);
                fTokens.Add(tok);

                i += length;
            } while (kind != TokenKind.EOF);
        }
        /// <summary>
        /// Searches fKeywords by halving, comparing the word in upper case. First characters decide
        /// the direction. If they match, the remaining characters are compared up to the shorter
        /// length, and then the lengths settle ties, so a word that begins a keyword sorts before
        /// it. Returns Identifier when nothing matches; for example, Select finds SELECT, while ORD
        /// and ORDERS both miss ORDER.
        /// </summary>
        static TokenKind CheckReserved(Char[] data, Int32 index, Int32 length) {
            Char ch = fUpTable[data[index]];
            Int32 mid, hi, comp, lo = 0;

            // Binary search in the sorted reserved list
            hi = fKeywords.Length - 1;
            while (lo <= hi) {
                comp = 0;
                mid = (lo + hi) >> 1;
                RTToken token = fKeywords[mid];
                if (token.ValueChars[0] == ch) {
                    Int32 offset = index + 1;
                    for (int i = 1; i < length; i++) {
                        // Stops when the word is longer than the keyword. The length comparison
                        // below then sends the search to the right; for example, ORDERS against
                        // ORDER compares 6 with 5.
                        if (i >= token.ValueChars.Length)
                            break;

                        Char c1 = fUpTable[data[offset]];
                        if (token.ValueChars[i] > c1) {
                            comp = -1;
                            break;
                        }
                        if (token.ValueChars[i] < c1) {
                            comp = 1;
                            break;
                        }
                        offset++;
                    }
                    if (comp == 0) {
                        // All compared characters are equal, so equal lengths mean a match. For
                        // example, ORD against ORDER gives -1, and the search goes left.
                        comp = length.CompareTo(token.ValueChars.Length);
                    }
                } else if (token.ValueChars[0] > ch) {
                    comp = -1;
                } else {
                    comp = 1;
                }

                if (comp == 0) {
                    // We found it
                    return token.TokenKind;
                } else if (comp > 0) {
                    // A positive result means the word sorts after this keyword, so the upper half
                    // is searched next.
                    lo = mid + 1;
                } else {
                    hi = mid - 1;
                }
            }

            return TokenKind.Identifier;
        }

        /// <summary>
        /// Tokenizes the whole text right here, so a ParserException comes out of the constructor.
        /// The four appended NULs give every look-ahead past the last real character a NUL to read
        /// instead of running off the array, and the first NUL marks the end. A null string joins
        /// as empty and yields only the EOF token.
        /// </summary>
        public Tokenizer(String data, Boolean skipWhitespace)
            : base() {
            fTokens = new List<Token>(64);
            Parse(
                (data + "\0\0\0\0").ToCharArray()
                );
            // fn is still 0 here. With skipWhitespace, the cursor starts on the first token whose
            // IsWhitespace is false.
            if (skipWhitespace && fTokens[fn].IsWhitespace) {
                Next(true);
            }
        }

        public void Next() {
            Next(true);
        }

        /// <summary>
        /// Moves to the next token, or with skipWhitespace to the next token whose IsWhitespace is
        /// false. It never goes past the end: from the last token, or when only skipped tokens
        /// follow, it stops at Count - 1. For example, if only the token at fn + 1 reports
        /// IsWhitespace, Next(true) from 0 sets fn to 2.
        /// </summary>
        public void Next(Boolean skipWhitespace) {
            Int32 i = 1;
            while (true) {
                if (fn + i >= fTokens.Count) {
                    fn = fTokens.Count - 1;
                    break;
                } else if (!skipWhitespace || !fTokens[fn + i].IsWhitespace) {
                    fn += i;
                    break;
                }
                ++i;
            }
        }

        public void Back() {
            Back(true);
        }

        /// <summary>
        /// Works like Next but goes backwards. If every earlier token is skipped, it stops at 0,
        /// even when that token is whitespace.
        /// </summary>
        public void Back(Boolean skipWhitespace) {
            Int32 i = 1;
            while (true) {
                if (fn - i < 0) {
                    fn = 0;
                    break;
                } else if (!skipWhitespace || !fTokens[fn - i].IsWhitespace) {
                    fn -= i;
                    break;
                }
                ++i;
            }
        }

        /// <summary>
        /// Reads any token by index, whitespace included, without using the cursor. An index
        /// outside 0 to Count - 1 throws from the list.
        /// </summary>
        public Token this[Int32 i] {
            get { return fTokens[i]; }
        }

        public Int32 Count {
            get { return fTokens.Count; }
        }

        /// <summary>
        /// Offset int Tokens array. Use this in conjunction with TokVal, etc
        /// </summary>
        public Int32 Current {
            get { return fn; }
            // Not range-checked, so setting a value outside the token list makes TokVal and the
            // other Tok properties throw.
            set { fn = value; }
        }

        public TokenKind TokVal {
            // These properties read the token at the cursor, so they follow Next, Back and
            // Current.
            get { return fTokens[fn].Kind; }
        }
        public String TokString {
            get { return fTokens[fn].Value; }
        }

        public Int32 TokRow {
            get { return fTokens[fn].Row; }
        }
        public Int32 TokCol {
            get { return fTokens[fn].Column; }
        }
    }
}
