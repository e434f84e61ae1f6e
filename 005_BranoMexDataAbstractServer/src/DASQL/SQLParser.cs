/*
 * Turns one SQL statement into a query tree using a recursive-descent parser that reads tokens
 * from a single Tokenizer. Parse looks at the first token and hands INSERT, UPDATE and DELETE to
 * their statement methods; anything else goes to the SELECT root. All of these call down into the
 * shared query and expression methods. Expressions are parsed in levels, each binding tighter than
 * the one above: OR/AND, then NOT with the predicates, then comparison, then additive, then
 * multiplicative, then unary signs, then single values. Every method reads the shared cursor's
 * Token and Value and advances it with Next. Each method starts on the first token of its
 * construct and returns with the cursor on the first token after it. Parse then drops the
 * tokenizer, so an instance parses only once.
 */
using BranoMex.DataAbstract;
using BranoMex.DataAbstract.SqlParsers;
using System;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace BranoMex.DataAbstract.Server.DASQL
{
    /// <summary>
    /// Used by creating it with the SQL text, optionally setting UnquotedIdentifierInUppercase,
    /// calling Parse once and reading Query; the static Parse does the first, third and fourth
    /// steps in one call.
    /// </summary>
    public class SQLParser
    {
        /// <summary>
        /// Shared token cursor for every parse method; set only by the string constructor and set
        /// back to null when Parse finishes, which Parse treats as the already-parsed state.
        /// </summary>
        private Tokenizer _parser;
        /// <summary>
        /// Root node of the parsed statement; assigned only when one of the statement methods
        /// returns without throwing.
        /// </summary>
        private Query _query;
        
        /// <summary>
        /// Read only by ParseIdentifier, so expression identifiers, function names and CAST type
        /// names follow it. ParseDottedIdentifier does not read it, so table names,
        /// INSERT/UPDATE/ORDER BY column names, star items and aliases keep their case.
        /// </summary>
        private Boolean _upperCaseIdentifiers = false;

        /// <summary>
        /// NumberStyles.Float with the invariant culture accepts a point and an exponent whatever
        /// the server culture, so "1.5E2" gives 150 and "2.50" gives 2.50; used for both DecNumber
        /// and RealNumber tokens.
        /// </summary>
        private decimal ParseFloatString(String value)
        {
            return decimal.Parse(value, NumberStyles.Float, NumberFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// Default integer styles with the invariant culture; the result is a decimal, so literals
        /// larger than a long still fit, while values beyond the decimal range make decimal.Parse
        /// throw OverflowException rather than a SqlParserException.
        /// </summary>
        private decimal ParseIntString(String s)
        {
            return decimal.Parse(s, NumberFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// Drops the first and last characters of the token text and reads the rest as hexadecimal
        /// into a ulong, then widens it to decimal; inner text "FF" gives 255, and more than
        /// sixteen hex digits overflow the ulong and throw.
        /// </summary>
        private decimal ParseHexString(String s)
        {
            var str = s.Substring(1, s.Length - 2);
            return ulong.Parse(str, System.Globalization.NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// Same trimming of one character at each end, then the inner digits are read in base 2, so
        /// inner text "101" gives 5.
        /// </summary>
        private decimal ParseBitString(String s)
        {
            return Convert.ToInt64(s.Substring(1, s.Length - 2), 2);
        }

        /// <summary>
        /// Lookahead for star items: walks identifier, period, identifier… and returns true as soon
        /// as a period is followed by "*". "t.*" and "s.t.*" give true; "t.c" and "t" give false; a
        /// bare "*" gives false because the loop never starts. The cursor is restored to where it
        /// started in both outcomes, so the caller parses the same tokens again.
        /// </summary>
        private Boolean CurrentIsAsteriskIdentifier()
        {
            var i = _parser.Current;
            
            while (_parser.Token == TokenKind.Identifier || _parser.Token == TokenKind.IdentifierString)
            {
                _parser.Next();
                // A name part not followed by a period ends the name without a star, so the answer
                // is false.
                if (_parser.Token != TokenKind.Period)
                    break;
                _parser.Next();
                if (_parser.Token == TokenKind.Asterisk)
                {
                    // Rewind before returning so ParseDottedIdentifier(true) can consume the whole
                    // "t.*" from its first part.
                    _parser.Current = i;
                    return true;
                }
            }
            
            _parser.Current = i;
            return false;
        }

        /// <summary>
        /// Called last by each statement method, so any leftover token, such as a second statement
        /// or a stray closing parenthesis, becomes a parse error instead of being ignored.
        /// </summary>
        private void ExpectEOF()
        {
            if (_parser.Token != TokenKind.EOF)
                Error("End of expression expected");
        }

        /// <summary>
        /// Only checks the current token and never advances; every caller calls Next itself after a
        /// successful check. The message names both the expected and the found token kinds.
        /// </summary>
        private void ExpectToken(TokenKind token)
        {
            if (_parser.Token != token)
                Error(String.Format("SQL Parser error: {0} token expected, {1} token found", token, _parser.Token));
        }

        /// <summary>
        /// Both overloads always throw, so no statement after an Error or failed ExpectToken call
        /// runs; row and column come from the tokenizer's current token.
        /// </summary>
        private void Error(String message)
        {
            throw new SqlParserException(_parser.Row, _parser.Column, message);
        }

        private void Error(String message, params object[] args)
        {
            throw new SqlParserException(_parser.Row, _parser.Column, message, args);
        }

        /// <summary>
        /// Joins the name parts with "." into one string. Quoted parts lose their surrounding quote
        /// characters and have doubled double quotes collapsed, so "my""t".x becomes my"t.x.
        /// Unquoted parts keep their case. When supportAsterisk is true a "*" part ends the name,
        /// so t.* gives "t.*". A first token that is neither kind throws through ExpectToken.
        /// </summary>
        private String ParseDottedIdentifier(bool supportAsterisk)
        {
            String result = String.Empty;
            
            while (true)
            {
                if (_parser.Token == TokenKind.Identifier)
                {
                    result += _parser.Value;
                    _parser.Next();
                }
                else if (_parser.Token == TokenKind.IdentifierString)
                {
                    result += _parser.Value.Substring(1, _parser.Value.Length - 2).Replace("\"\"", "\"");
                    _parser.Next();
                }
                else if (_parser.Token == TokenKind.Asterisk && supportAsterisk)
                {
                    result += "*";
                    _parser.Next();
                    // A star can only be the last part, so the loop stops here without looking for
                    // another period.
                    break;
                }
                else
                    ExpectToken(TokenKind.Identifier);

                // The name continues only across a period; a period followed by something other
                // than a name part throws on the next pass.
                if (_parser.Token != TokenKind.Period)
                    break;
                result += ".";
                _parser.Next();
            }

            return result;
        }

        /// <summary>
        /// The element is created before the name tokens are consumed, and the name is read by
        /// ParseDottedIdentifier without star support.
        /// </summary>
        private TableNameElement ParseTableName()
        {
            var result = new TableNameElement(_parser);
            result.Name = ParseDottedIdentifier(false);
            return result;
        }

        private ColumnNameElement ParseColumnName()
        {
            var result = new ColumnNameElement(_parser);
            result.Name = ParseDottedIdentifier(false);
            return result;
        }

        /// <summary>
        /// Entered on WHERE; Next skips the keyword and the condition is a full AND/OR expression.
        /// </summary>
        private WhereClauseElement ParseWhere()
        {
            var result = new WhereClauseElement(_parser);
            _parser.Next();
            result.Condition = ParseExpression();
            return result;
        }

        /// <summary>
        /// Entered on GROUP; BY must follow, then at least one expression, with further expressions
        /// separated by commas.
        /// </summary>
        private GroupByClauseElement ParseGroupBy()
        {
            var result = new GroupByClauseElement(_parser);
            _parser.Next();
            ExpectToken(TokenKind.By);
            _parser.Next();
            while (true)
            {
                result.Conditions.Add(ParseExpression());
                if (_parser.Token != TokenKind.Comma)
                    break;
                _parser.Next();
            }
            return result;
        }

        private HavingClauseElement ParseHaving()
        {
            // Entered on HAVING; like WHERE, its condition is a full AND/OR expression.
            var result = new HavingClauseElement(_parser);
            _parser.Next();
            result.Condition = ParseExpression();
            return result;
        }

        /// <summary>
        /// Reads either a parenthesised set expression or a dotted table name, each optionally
        /// followed by an alias. AS is optional, so "FROM t x" gives t the alias x. Keywords such
        /// as WHERE or JOIN have their own token kinds, so they end the reference instead of being
        /// taken as an alias.
        /// </summary>
        private TableReferenceElement ParseTableRef()
        {
            TableReferenceElement result;
            if (_parser.Token == TokenKind.ParenthesisLeft)
            {
                _parser.Next();
                var sub = new TableSubqueryReferenceElement(_parser);
                sub.Query = ParseSelectExpression();
                result = sub;
                // The subquery must be closed before its alias, as in "(SELECT a FROM t) s".
                ExpectToken(TokenKind.ParenthesisRight);
                _parser.Next();
                if (_parser.Token == TokenKind.As || _parser.Token == TokenKind.Identifier || _parser.Token == TokenKind.IdentifierString)
                {
                    // The Error branch can only be reached after AS, because otherwise the
                    // enclosing test already proved the token is an identifier; quoted aliases are
                    // unescaped like quoted name parts.
                    if (_parser.Token == TokenKind.As)
                        _parser.Next();
                    if (_parser.Token == TokenKind.Identifier)
                        (result as TableSubqueryReferenceElement).Alias = _parser.Value;
                    else if (_parser.Token == TokenKind.IdentifierString)
                        (result as TableSubqueryReferenceElement).Alias = _parser.Value.Substring(1, _parser.Value.Length - 2).Replace("\"\"", "\"");
                    else
                        Error("Identifier expected");
                    _parser.Next();
                }
            }
            else
            {
                result = new TableNameReferenceElement(_parser, ParseDottedIdentifier(false));
                if (_parser.Token == TokenKind.As || _parser.Token == TokenKind.Identifier || _parser.Token == TokenKind.IdentifierString)
                {
                    if (_parser.Token == TokenKind.As)
                        _parser.Next();
                    if (_parser.Token == TokenKind.Identifier)
                        (result as TableNameReferenceElement).Alias = _parser.Value;
                    else if (_parser.Token == TokenKind.IdentifierString)
                        (result as TableNameReferenceElement).Alias = _parser.Value.Substring(1, _parser.Value.Length - 2).Replace("\"\"", "\"");
                    else
                        Error("Identifier expected");
                    _parser.Next();
                }
            }

            return result;
        }

        /// <summary>
        /// Entered on NATURAL, INNER, LEFT, RIGHT, FULL or JOIN. LEFT, RIGHT and FULL become their
        /// Outer kinds when OUTER follows and their plain kinds otherwise, so "LEFT OUTER JOIN"
        /// gives LeftOuter and "LEFT JOIN" gives Left. A bare JOIN assigns no Type here.
        /// </summary>
        private TableJoinReferenceElement ParseJoin()
        {
            TableJoinReferenceElement result = new TableJoinReferenceElement(_parser);
            if (_parser.Token == TokenKind.Natural)
            {
                result.Natural = true;
                _parser.Next();
            }
            // No default case: any other token falls through to the JOIN check below, which throws
            // unless it is JOIN.
            switch (_parser.Token)
            {
                case TokenKind.Inner: result.Type = JoinType.Inner; _parser.Next(); break;
                case TokenKind.Left:
                    _parser.Next();
                    if (_parser.Token == TokenKind.Outer)
                    {
                        result.Type = JoinType.LeftOuter;
                        _parser.Next();
                    }
                    else
                        result.Type = JoinType.Left;
                    break;
                case TokenKind.Right:
                    _parser.Next();
                    if (_parser.Token == TokenKind.Outer)
                    {
                        result.Type = JoinType.RightOuter;
                        _parser.Next();
                    }
                    else
                        result.Type = JoinType.Right;
                    break;
                case TokenKind.Full:
                    _parser.Next();
                    if (_parser.Token == TokenKind.Outer)
                    {
                        result.Type = JoinType.FullOuter;
                        _parser.Next();
                    }
                    else
                        result.Type = JoinType.Full;
                    break;
            }
            ExpectToken(TokenKind.Join);
            _parser.Next();
            // The joined table goes through ParseTableRef, so it can be a name or a parenthesised
            // subquery, each with an alias; the ON condition is optional.
            result.Table = ParseTableRef();
            if (_parser.Token == TokenKind.On)
            {
                _parser.Next();
                result.Condition = ParseExpression();
            }
            return result;
        }

        /// <summary>
        /// Gives AND precedence over OR, both left-associative. Tracing "a OR b AND c OR d": cond =
        /// a; at the first OR, cond2 = b, the inner loop makes (b AND c), and cond = a OR (b AND
        /// c); at the second OR, cond2 = d and cond = (a OR (b AND c)) OR d.
        /// </summary>
        private Expression ParseExpression()
        {
            var cond = ParseSqlOperatorExpression();

            // ANDs before the first OR chain to the left: "a AND b AND c" gives (a AND b) AND c.
            while (_parser.Token == TokenKind.And)
            {
                _parser.Next();
                cond = new BinaryExpression(_parser, BinaryOperator.And, cond, ParseSqlOperatorExpression());
            }

            while (_parser.Token == TokenKind.Or)
            {
                _parser.Next();
                var cond2 = ParseSqlOperatorExpression();

                // ANDs after an OR are folded into that OR's right operand before the OR node is
                // built, which is what keeps AND binding tighter.
                while (_parser.Token == TokenKind.And)
                {
                    _parser.Next();
                    cond2 = new BinaryExpression(_parser, BinaryOperator.And, cond2, ParseSqlOperatorExpression());
                }
                
                cond = new BinaryExpression(_parser, BinaryOperator.Or, cond, cond2);
            }

            return cond;
        }

        /// <summary>
        /// Handles leading NOT, EXISTS, and the predicate operators LIKE, BETWEEN, IN, IS [NOT]
        /// NULL, NOT BETWEEN and NOT IN, placed above comparisons. It never consumes AND or OR;
        /// those are left for ParseExpression.
        /// </summary>
        private Expression ParseSqlOperatorExpression()
        {
            bool notop = false;
            // Each leading NOT flips the flag, so "NOT NOT x" cancels to plain x; the single NOT
            // wrapper is applied at done around the whole predicate, so "NOT a LIKE b" becomes NOT
            // (a LIKE b).
            while (_parser.Token == TokenKind.Not)
            {
                _parser.Next();
                notop = !notop;
            }

            Expression result;
            // The EXISTS operand is read by ParseSelect, which takes a parenthesised subquery
            // through ParseSelectPrimary and also accepts a trailing ORDER BY.
            if (_parser.Token == TokenKind.Exists)
            {
                _parser.Next();
                result = new UnaryExpression(_parser)
                {
                    Operator = UnaryOperator.Exists,
                    Value = ParseSelect()
                };
            }
            else
            {
                result = ParseCompareExpression();

            again:

                BinaryOperator infixop;
                // Here NOT only counts as NOT BETWEEN or NOT IN. The position is saved so that a
                // NOT followed by anything else is given back: the cursor is rewound onto the NOT
                // and the predicate ends there.
                if (_parser.Token == TokenKind.Not)
                {
                    var curpos = _parser.Current;
                    _parser.Next();
                    if (_parser.Token == TokenKind.Between)
                        infixop = BinaryOperator.NotBetween;
                    else if (_parser.Token == TokenKind.In)
                        infixop = BinaryOperator.NotIn;
                    else
                    {
                        _parser.Current = curpos;
                        goto done;
                    }
                    _parser.Next();
                } 
                else if (_parser.Token == TokenKind.Like)
                {
                    infixop = BinaryOperator.Like;
                    _parser.Next();
                }
                else if (_parser.Token == TokenKind.Between)
                {
                    infixop = BinaryOperator.Between;
                    _parser.Next();
                }
                else if (_parser.Token == TokenKind.In)
                {
                    infixop = BinaryOperator.In;
                    _parser.Next();
                }
                else if (_parser.Token == TokenKind.Is)
                {
                    // IS must be followed by NULL or by NOT NULL; any other word after IS throws
                    // through ExpectToken.
                    _parser.Next();
                    if (_parser.Token == TokenKind.Not)
                    {
                        _parser.Next();
                        ExpectToken(TokenKind.Null);
                        _parser.Next();
                        infixop = BinaryOperator.IsNotNull;
                    }
                    else
                    {
                        ExpectToken(TokenKind.Null);
                        _parser.Next();
                        infixop = BinaryOperator.IsNull;
                    }
                }
                else
                    goto done;
                
                // IS NULL and IS NOT NULL take no right operand, so they wrap the left value in a
                // unary node. BETWEEN builds a three-part node. LIKE, IN and NOT IN take their
                // right operand from ParseCompareExpression, so "x IN (1, 2)" gets a
                // ValueListExpression from the parenthesis case of ParseValueExpression.
                switch (infixop)
                {
                    case BinaryOperator.IsNotNull:
                        result = new UnaryExpression(_parser)
                        {
                            Operator = UnaryOperator.IsNotNull,
                            Value = result
                        };
                        break;

                    case BinaryOperator.IsNull:
                        result = new UnaryExpression(_parser)
                        {
                            Operator = UnaryOperator.IsNull,
                            Value = result
                        };
                        break;

                    case BinaryOperator.Between:
                    case BinaryOperator.NotBetween:
                        // Both bounds are parsed with this same method, which never consumes AND,
                        // so in "x BETWEEN 1 AND 5" the lower bound stops at 1, the AND is left
                        // for the ExpectToken check, and the upper bound is 5.
                        result = new BetweenExpression(_parser)
                        {
                            Not = infixop == BinaryOperator.NotBetween,
                            Value = result,
                            Lower = ParseSqlOperatorExpression()
                        };
                        ExpectToken(TokenKind.And);
                        _parser.Next();
                        ((BetweenExpression)result).Upper = ParseSqlOperatorExpression();
                        break;
                    
                    default:
                        result = new BinaryExpression(_parser, infixop, result, ParseCompareExpression());
                        break;
                }

                // Predicates chain left to right, with the previous result as the new left
                // operand: "a LIKE b NOT IN (c, d)" gives NotIn(Like(a, b), (c, d)).
                if (_parser.Token == TokenKind.Is || _parser.Token == TokenKind.Like || _parser.Token == TokenKind.Not || _parser.Token == TokenKind.Between || _parser.Token == TokenKind.In)
                    goto again;
            }

        done:

            if (notop)
                result = new UnaryExpression(_parser)
                {
                    Operator = UnaryOperator.Not,
                    Value = result
                };

            return result;
        }

        /// <summary>
        /// Comparisons are left-associative over additive operands: "a = b = c" gives (a = b) = c.
        /// The initial Equals covers the Equals token, which the switch does not list.
        /// </summary>
        private Expression ParseCompareExpression()
        {
            Expression result = ParseAdditionExpression();
            while (_parser.Token == TokenKind.Equals || _parser.Token == TokenKind.NotEquals ||
                        _parser.Token == TokenKind.LessThan || _parser.Token == TokenKind.LessThanOrEquals || 
                        _parser.Token == TokenKind.GreaterThan || _parser.Token == TokenKind.GreaterThanOrEquals)
            {
                var infixop = BinaryOperator.Equals;
                switch (_parser.Token)
                {
                    case TokenKind.LessThan: infixop = BinaryOperator.LessThan; break;
                    case TokenKind.LessThanOrEquals: infixop = BinaryOperator.LessOrEqualThan; break;
                    case TokenKind.GreaterThan: infixop = BinaryOperator.GreaterThan; break;
                    case TokenKind.GreaterThanOrEquals: infixop = BinaryOperator.GreaterOrEqualThan; break;
                    case TokenKind.NotEquals: infixop = BinaryOperator.NotEquals; break;
                }
                _parser.Next();
                var right = ParseAdditionExpression();
                result = new BinaryExpression(_parser, infixop, result, right);
            }
            return result;
        }

        /// <summary>
        /// +, - and the concatenation operator share one level and are left-associative: "1 - 2 +
        /// 3" gives (1 - 2) + 3, and "a || b + c" gives (a || b) + c.
        /// </summary>
        private Expression ParseAdditionExpression()
        {
            Expression result = ParseMultiplyExpression();
            while (_parser.Token == TokenKind.PlusSign || _parser.Token == TokenKind.MinusSign || _parser.Token == TokenKind.ConcatenationOperator)
            {
                var infixop = BinaryOperator.Plus;
                switch (_parser.Token)
                {
                    case TokenKind.MinusSign: infixop = BinaryOperator.Minus; break;
                    case TokenKind.ConcatenationOperator: infixop = BinaryOperator.Concat; break;
                }
                _parser.Next();
                var right = ParseMultiplyExpression();
                result = new BinaryExpression(_parser, infixop, result, right);
            }
            return result;
        }

        /// <summary>
        /// *, / and % bind tighter than the additive level because their operands are parsed first:
        /// "1 + 2 * 3" gives 1 + (2 * 3).
        /// </summary>
        private Expression ParseMultiplyExpression()
        {
            Expression result = ParseUnaryExpression();
            while (_parser.Token == TokenKind.Asterisk || _parser.Token == TokenKind.Solidus || _parser.Token == TokenKind.Percent)
            {
                var infixop = BinaryOperator.Multiply;
                switch (_parser.Token)
                {
                    case TokenKind.Solidus: infixop = BinaryOperator.Divide; break;
                    case TokenKind.Percent: infixop = BinaryOperator.Mod; break;
                }
                _parser.Next();
                var right = ParseUnaryExpression();
                result = new BinaryExpression(_parser, infixop, result, right);
            }
            return result;
        }

        /// <summary>
        /// Builds a chain of sign nodes: parsed holds the outermost node and current the innermost,
        /// and each new sign is nested inside current. "- + 5" gives Minus(Plus(5)), while a plain
        /// "5" is returned with no wrapper. Signs bind tighter than *, so "-a * b" gives (Minus a)
        /// * b.
        /// </summary>
        private Expression ParseUnaryExpression()
        {
            Expression parsed = null;
            Expression current = null;
            while (true)
            {
                UnaryExpression cur;
                switch (_parser.Token)
                {
                    case TokenKind.PlusSign:
                        cur = new UnaryExpression(_parser) { Operator = UnaryOperator.Plus };
                        if (parsed == null) parsed = cur; else ((UnaryExpression)current).Value = cur;
                        current = cur;
                        _parser.Next();
                        break;
                    case TokenKind.MinusSign:
                        cur = new UnaryExpression(_parser) { Operator = UnaryOperator.Minus };
                        if (parsed == null) parsed = cur; else ((UnaryExpression)current).Value = cur;
                        current = cur;
                        _parser.Next();
                        break;
                    default:
                        goto done;
                }
            }

            done:
            var val = ParseValueExpression();
            if (parsed == null)
                parsed = val;
            else
                ((UnaryExpression)current).Value = val;

            return parsed;
        }

        /// <summary>
        /// Parses one primary value and leaves the cursor on the token after it. Every case either
        /// builds a node or throws, so a null result is never returned.
        /// </summary>
        private Expression ParseValueExpression()
        {
            Expression result = null;
            switch (_parser.Token)
            {
                case TokenKind.Identifier:
                case TokenKind.IdentifierString:
			        // ParseIdentifier consumes every dotted part, so "s.f(1)" is a call to a
			        // function named "s.f", and "t.col" is a single identifier "t.col".
			        string iden = ParseIdentifier();
			        if (_parser.Token == TokenKind.ParenthesisLeft)
			        {
				        var func = new CustomFunctionExpression(_parser);
				        func.Identifier = iden;
				        _parser.Next();
				        // An empty argument list "f()" skips the loop and the Next below consumes
				        // ")". Otherwise the arguments are full expressions, and anything other
				        // than a comma or ")" between them throws.
				        if (_parser.Token != TokenKind.ParenthesisRight)
					        while (true)
					        {
						        func.Parameters.Add(ParseExpression());
						        if (_parser.Token == TokenKind.ParenthesisRight)
							        break;
						        ExpectToken(TokenKind.Comma);
						        _parser.Next();
					        }
				        _parser.Next();
				        result = func;
			        }
			        else 
				        result = new IdentifierExpression(_parser) { Identifier = iden };
			        break;
		        
                case TokenKind.ParenthesisLeft:
                    _parser.Next();
                    // "(" starts a subquery only when SELECT follows directly. Otherwise one
                    // expression is read, and a comma turns the contents into a value list: "(1,
                    // 2, 3)" gives a ValueListExpression with three items, while "(1)" gives just
                    // 1.
                    if (_parser.Token == TokenKind.Select)
                        result = ParseSelectExpression();
                    else
                    {
                        result = ParseExpression();
                        if (_parser.Token == TokenKind.Comma)
                        {
                            var cur = new ValueListExpression(_parser);
                            cur.Items.Add(result);
                            result = cur;
                            do
                            {
                                _parser.Next();
                                cur.Items.Add((ParseExpression()));
                            } while (_parser.Token == TokenKind.Comma);
                        }
                    }
                    ExpectToken(TokenKind.ParenthesisRight);
                    _parser.Next();
                    break;
                case TokenKind.Case:
                    // Each branch is WHEN condition THEN value, collected in source order; ELSE is
                    // optional and END is required. The method returns here because the cursor is
                    // already past END.
                    var c = new CaseConditionalExpression(_parser);
                    _parser.Next();
                    while (_parser.Token == TokenKind.When)
                    {
                        var cc = new ConditionalExpression();
                        _parser.Next();
                        cc.Condition = ParseExpression();
                        ExpectToken(TokenKind.Then);
                        _parser.Next();
                        cc.Value = ParseExpression();
                        c.Conditions.Add(cc);
                    }
                    if (_parser.Token == TokenKind.Else)
                    {
                        _parser.Next();
                        c.DefaultValue = ParseExpression();
                    }
                    ExpectToken(TokenKind.End);
                    _parser.Next();
                    return c;
                case TokenKind.Iif:
                    // IIF(cond, a, b) reuses the CASE node with one branch and a default, so IIF(x
                    // > 0, 1, 2) has the same shape as CASE WHEN x > 0 THEN 1 ELSE 2 END; exactly
                    // three arguments are accepted.
                    c = new CaseConditionalExpression(_parser);
                    _parser.Next();
                    ExpectToken(TokenKind.ParenthesisLeft);
                    var cx = new ConditionalExpression();
                    _parser.Next();
                    cx.Condition = ParseExpression();
                    ExpectToken(TokenKind.Comma);
                    _parser.Next();
                    cx.Value = ParseExpression();
                    c.Conditions.Add(cx);
                    ExpectToken(TokenKind.Comma);
                    _parser.Next();
                    c.DefaultValue = ParseExpression();
                    ExpectToken(TokenKind.ParenthesisRight);
                    _parser.Next();
                    return c;
                case TokenKind.Null:
                    result = new ValueExpression(_parser) { Type = ValueType.Null };
                    _parser.Next();
                    break;
                case TokenKind.True:
                    result = new ValueExpression(_parser) { Type = ValueType.True };
                    _parser.Next();
                    break;
                case TokenKind.False:
                    result = new ValueExpression(_parser) { Type = ValueType.False };
                    _parser.Next();
                    break;
                case TokenKind.Unknown:
                    result = new ValueExpression(_parser) { Type = ValueType.Unknown };
                    _parser.Next();
                    break;
                case TokenKind.IntNumber:
                    // Every numeric literal becomes a NumberExpression holding a decimal, whatever
                    // its notation: integer, decimal, real, binary or hexadecimal.
                    result = new NumberExpression(_parser) { Value = ParseIntString(_parser.Value) };
                    _parser.Next();
                    break;
                case TokenKind.DecNumber:
                case TokenKind.RealNumber:
                    result = new NumberExpression(_parser) { Value = ParseFloatString(_parser.Value) };
                    _parser.Next();
                    break;
                case TokenKind.BinString:
                    result = new NumberExpression(_parser) { Value = ParseBitString(_parser.Value) };
                    _parser.Next();
                    break;
                case TokenKind.HexString:
                    result = new NumberExpression(_parser) { Value = ParseHexString(_parser.Value) };
                    _parser.Next();
                    break;
                case TokenKind.String:
                    // Drops the surrounding quote characters and collapses doubled single quotes,
                    // so 'it''s' gives it's.
                    result = new StringExpression(_parser) { Value = _parser.Value.Substring(1, _parser.Value.Length - 2).Replace("''", "'") };
                    _parser.Next();
                    break;
                case TokenKind.Colon:
                    // The token text minus its first character becomes the parameter identifier.
                    result = new ParameterExpression(_parser) { Identifier = _parser.Value.Substring(1, _parser.Value.Length - 1).Replace("''", "'") };
                    _parser.Next();
                    break;
                case TokenKind.Cast:
                    // CAST(value AS type): the type name is read by ParseIdentifier, so dotted
                    // names are accepted and unquoted parts are uppercased when that option is on.
                    result = new CastExpression(_parser);
                    _parser.Next();
                    ExpectToken(TokenKind.ParenthesisLeft);
                    _parser.Next();
                    (result as CastExpression).Value = ParseExpression();
                    ExpectToken(TokenKind.As);
                    _parser.Next();
                    (result as CastExpression).TargetName = new TypeNameElement(_parser) { Name = ParseIdentifier() };
                    ExpectToken(TokenKind.ParenthesisRight);
                    _parser.Next();
                    break;
                case TokenKind.Substring:
                    // Only the keyword form SUBSTRING(value FROM start [FOR length]) is parsed;
                    // Length is left unset when FOR is absent.
                    var f = new SubstringFunctionExpression(_parser);
                    _parser.Next();
                    ExpectToken(TokenKind.ParenthesisLeft);
                    _parser.Next();
                    f.Value = this.ParseExpression();
                    ExpectToken(TokenKind.From);
                    _parser.Next();
                    f.StartPos = this.ParseExpression();
                    if (_parser.Token == TokenKind.For)
                    {
                        _parser.Next();
                        f.Length = ParseExpression();
                    }
                    ExpectToken(TokenKind.ParenthesisRight);
                    _parser.Next();
                    result = f;
                    break;
                case TokenKind.Current_Date:
                    // The CURRENT_DATE, CURRENT_TIME and CURRENT_TIMESTAMP keywords are complete
                    // values on their own; no parentheses are read.
                    result = new SimpleFunctionExpression(_parser, SimpleFunctionKind.CurrentDate);
                    _parser.Next();
                    break;
                case TokenKind.Current_Time:
                    result = new SimpleFunctionExpression(_parser, SimpleFunctionKind.CurrentTime);
                    _parser.Next();
                    break;
                case TokenKind.Current_Timestamp:
                    result = new SimpleFunctionExpression(_parser, SimpleFunctionKind.CurrentTimeStamp);
                    _parser.Next();
                    break;
                case TokenKind.Upper:
                case TokenKind.Lower:
                case TokenKind.Char_Length:
                case TokenKind.CharacterLength:
                case TokenKind.Bit_Length:
                case TokenKind.Octet_Length:
                    // One-argument functions in parentheses; CHAR_LENGTH and CHARACTER_LENGTH both
                    // map to the CharLength kind.
                    var sf = new SimpleFunctionExpression(_parser);
                    switch (_parser.Token)
                    {
                        case TokenKind.Upper: sf.Kind = SimpleFunctionKind.Upper; break;
                        case TokenKind.Lower: sf.Kind = SimpleFunctionKind.Lower; break;
                        case TokenKind.Char_Length: sf.Kind = SimpleFunctionKind.CharLength; break;
                        case TokenKind.CharacterLength: sf.Kind = SimpleFunctionKind.CharLength; break;
                        case TokenKind.Bit_Length: sf.Kind = SimpleFunctionKind.BitLength; break;
                        case TokenKind.Octet_Length: sf.Kind = SimpleFunctionKind.OctetLength; break;
                    }
                    _parser.Next();
                    ExpectToken(TokenKind.ParenthesisLeft);
                    _parser.Next();
                    sf.Value = this.ParseExpression();
                    ExpectToken(TokenKind.ParenthesisRight);
                    _parser.Next();
                    result = sf;
                    break;
                case TokenKind.Extract:
                    DatePartKind datePart = default(DatePartKind);
                    _parser.Next();
                    ExpectToken(TokenKind.ParenthesisLeft);
                    _parser.Next();
                    // EXTRACT takes the value first and the date-part keyword after the comma, as
                    // in EXTRACT(d, YEAR); the token after the comma is consumed by the Next
                    // below.
                    var datePartValue = this.ParseExpression();
                    ExpectToken(TokenKind.Comma);
                    _parser.Next();
                    switch (_parser.Token)
                    {
                        case TokenKind.Second: datePart = DatePartKind.Second; break;
                        case TokenKind.Minute: datePart = DatePartKind.Minute; break;
                        case TokenKind.Hour: datePart = DatePartKind.Hour; break;
                        case TokenKind.Day: datePart = DatePartKind.Day; break;
                        case TokenKind.Week: datePart = DatePartKind.Week; break;
                        case TokenKind.Month: datePart = DatePartKind.Month; break;
                        case TokenKind.Year: datePart = DatePartKind.Year; break;
                    }
                    _parser.Next();
                    ExpectToken(TokenKind.ParenthesisRight);
                    _parser.Next();
                    result = new DatePartFunctionExpression(_parser, datePartValue, datePart);
                    break;
                case TokenKind.Count:
                case TokenKind.Avg:
                case TokenKind.Min:
                case TokenKind.Max:
                case TokenKind.Sum:
                    // ParseAggregateFunction is entered on the function keyword itself and reads
                    // its own parentheses.
                    result = ParseAggregateFunction();
                    break;
                // COALESCE takes exactly two arguments, Value and ReplacementValue; the node is
                // created after the keyword has been consumed.
                case TokenKind.Coalesce:
                    _parser.Next();
                    var ff = new CoalesceFunctionExpression(_parser);
                    ExpectToken(TokenKind.ParenthesisLeft);
                    _parser.Next();
                    ff.Value = ParseExpression();
                    ExpectToken(TokenKind.Comma);
                    _parser.Next();
                    ff.ReplacementValue = ParseExpression();
                    ExpectToken(TokenKind.ParenthesisRight);
                    _parser.Next();
                    result = ff;
                    break;
                case TokenKind.Trim:
                    // TRIM([LEADING|TRAILING|BOTH] x [FROM y]). When FROM follows the first
                    // expression, that expression is reinterpreted as the trim character:
                    // TRIM(LEADING '0' FROM code) gives Kind Left, Char '0' and Value code, while
                    // TRIM(name) sets only Value.
                    var t = new TrimFunctionExpression(_parser);
                    _parser.Next();
                    ExpectToken(TokenKind.ParenthesisLeft);
                    _parser.Next();
                    if (_parser.Token == TokenKind.Leading)
                    {
                        t.Kind = TrimKind.Left;
                        _parser.Next();
                    }
                    else if (_parser.Token == TokenKind.Trailing)
                    {
                        t.Kind = TrimKind.Right;
                        _parser.Next();
                    }
                    else if (_parser.Token == TokenKind.Both)
                    {
                        t.Kind = TrimKind.Both;
                        _parser.Next();
                    }
                    t.Value = ParseExpression();
                    if (_parser.Token == TokenKind.From)
                    {
                        _parser.Next();
                        t.Char = t.Value;
                        t.Value = ParseExpression();
                    }
                    ExpectToken(TokenKind.ParenthesisRight);
                    _parser.Next();
                    result = t;
                    break;
                case TokenKind.TrimLeft:
                case TokenKind.TrimRight:
                    // TRIMLEFT and TRIMRIGHT take a single argument and set no trim character.
                    t = new TrimFunctionExpression(_parser);
                    t.Kind = _parser.Token == TokenKind.TrimLeft ? TrimKind.Left : TrimKind.Right;
                    _parser.Next();
                    ExpectToken(TokenKind.ParenthesisLeft);
                    _parser.Next();
                    t.Value = ParseExpression();
                    ExpectToken(TokenKind.ParenthesisRight);
                    _parser.Next();
                    result = t;
                    break;
                default:
                    throw new SqlParserException(_parser.Row, _parser.Column, "Expression expected");
            }
            return result;
        }

        /// <summary>
        /// Maps the keyword to a kind, and an optional DISTINCT or ALL to its variant:
        /// "COUNT(DISTINCT x)" gives CountDistinct, "SUM(ALL x)" gives SumAll, and "COUNT(*)" gives
        /// Count with AsteriskValue set and no Value.
        /// </summary>
        private Expression ParseAggregateFunction()
        {
            var result = new SetFunctionExpression(_parser);
            switch (_parser.Token)
            {
                case TokenKind.Avg: result.Kind = SetFunctionKind.Avg; break;
                case TokenKind.Sum: result.Kind = SetFunctionKind.Sum; break;
                case TokenKind.Count: result.Kind = SetFunctionKind.Count; break;
                case TokenKind.Max: result.Kind = SetFunctionKind.Max; break;
                case TokenKind.Min: result.Kind = SetFunctionKind.Min; break;
            }
            _parser.Next();
            ExpectToken(TokenKind.ParenthesisLeft);
            _parser.Next();
            if (_parser.Token == TokenKind.Distinct)
            {
                _parser.Next();
                switch (result.Kind)
                {
                    case SetFunctionKind.Avg: result.Kind = SetFunctionKind.AvgDistinct; break;
                    case SetFunctionKind.Sum: result.Kind = SetFunctionKind.SumDistinct; break;
                    case SetFunctionKind.Count: result.Kind = SetFunctionKind.CountDistinct; break;
                    case SetFunctionKind.Max: result.Kind = SetFunctionKind.MaxDistinct; break;
                    case SetFunctionKind.Min: result.Kind = SetFunctionKind.MinDistinct; break;
                }
            } 
            else if (_parser.Token == TokenKind.All)
            {
                _parser.Next();
                switch (result.Kind)
                {
                    case SetFunctionKind.Avg: result.Kind = SetFunctionKind.AvgAll; break;
                    case SetFunctionKind.Sum: result.Kind = SetFunctionKind.SumAll; break;
                    case SetFunctionKind.Count: result.Kind = SetFunctionKind.CountAll; break;
                    case SetFunctionKind.Max: result.Kind = SetFunctionKind.MaxAll; break;
                    case SetFunctionKind.Min: result.Kind = SetFunctionKind.MinAll; break;
                }
            }
            if (_parser.Token == TokenKind.Asterisk)
            {
                _parser.Next();
                result.AsteriskValue = true;
            } 
            else
                result.Value = ParseExpression();
            ExpectToken(TokenKind.ParenthesisRight);
            _parser.Next();
            // OVER is accepted only with empty parentheses: "SUM(x) OVER ()" sets HasOverClause,
            // and any content inside the parentheses fails the ")" check.
            if (_parser.Token == TokenKind.Over)
            {
                result.HasOverClause = true;
                _parser.Next();
                ExpectToken(TokenKind.ParenthesisLeft);
                _parser.Next();
                ExpectToken(TokenKind.ParenthesisRight);
                _parser.Next();
            }
            return result;
        }
        
        /// <summary>
        /// Reads dotted names like ParseDottedIdentifier without star support, with two
        /// differences: unquoted parts are uppercased when _upperCaseIdentifiers is on, and quoted
        /// parts lose only their surrounding quotes, keeping any doubled quotes. With the option
        /// on, my."Tab" gives MY.Tab.
        /// </summary>
        private String ParseIdentifier()
        {
            String result = String.Empty;
            while (true)
            {
                if (_parser.Token == TokenKind.IdentifierString)
                    result += _parser.Value.Substring(1, _parser.Value.Length - 2);
                else if (_parser.Token == TokenKind.Identifier)
                {
                    if (_upperCaseIdentifiers)
                        result += _parser.Value.ToUpperInvariant();
                    else
                        result += _parser.Value;
                }
                else
                    ExpectToken(TokenKind.Identifier);
                _parser.Next();
                if (_parser.Token != TokenKind.Period)
                    break;
                result += ".";
                _parser.Next();
            }
            return result;
        }

        /// <summary>
        /// Entered on VALUES or SELECT. It reads either a row constructor or a single SELECT block
        /// with its FROM, joins, WHERE, GROUP BY and HAVING. Set operators and ORDER BY are left to
        /// the callers.
        /// </summary>
        private SimpleTableExpression ParseSimpleTable()
        {
            if (_parser.Token != TokenKind.Values && _parser.Token != TokenKind.Select)
                Error("VALUES or SELECT expected");

            if (_parser.Token == TokenKind.Values)
            {
                var result = new ValueConstructorExpression(_parser);
                ValueListExpression vle;
                // Next is called once past VALUES and once past each comma between rows, so each
                // pass starts on "(". Every row must be parenthesised, as in "VALUES (1, 2), (3, 4)".
                _parser.Next();
                do
                {
                    vle = new ValueListExpression(_parser);
                    result.Items.Add(vle);
                    ExpectToken(TokenKind.ParenthesisLeft);
                    _parser.Next();
                    // Items in one row are full expressions separated by commas, and the row must
                    // end with ")".
                    do
                    {
                        vle.Items.Add((ParseExpression()));
                        if (_parser.Token != TokenKind.Comma)
                        {
                            ExpectToken(TokenKind.ParenthesisRight);
                            _parser.Next();
                            break;
                        }
                        _parser.Next();
                    } while (true);
                    if (_parser.Token != TokenKind.Comma)
                        break;
                    _parser.Next();
                } while (true);
                return result;
            }

            var select = new SelectExpression(_parser);

            // Skips SELECT. TOP and then SKIP are each read as a single value, in that order, as
            // in "SELECT TOP 10 SKIP 20 a FROM t".
            _parser.Next();
            if (_parser.Token == TokenKind.Top)
            {
                _parser.Next();
                select.Top = this.ParseValueExpression();
            }
            if (_parser.Token == TokenKind.Skip)
            {
                _parser.Next();
                select.Skip = this.ParseValueExpression();
            }
            // The ALL or DISTINCT qualifier is only looked for after TOP and SKIP.
            if (_parser.Token == TokenKind.All)
            {
                select.Qualifier = SelectQualifier.All;
                _parser.Next();
            } 
            else if (_parser.Token == TokenKind.Distinct)
            {
                select.Qualifier = SelectQualifier.Distinct;
                _parser.Next();
            }
            // A bare "*" as the first item is the whole select list; no comma loop follows it.
            if (_parser.Token == TokenKind.Asterisk)
            {
                select.Items.Add(new AsteriskSelectItemElement(_parser) { Value = "*" }); 
                _parser.Next();
            }
            else 
            {
                do
                {
                    if (_parser.Token == TokenKind.Asterisk)
                        Error("* is not allowed in SELECT after the first item");

                    // Star items such as t.* are found by lookahead and stored as their dotted
                    // text.
                    if (CurrentIsAsteriskIdentifier())
                        select.Items.Add(new AsteriskSelectItemElement(_parser) { Value = this.ParseDottedIdentifier(true) });
                    else
                    {
                        var cur = new ExpressionSelectItemElement(_parser);
                        select.Items.Add(cur);
                        
                        // Each item is one primary value, not a full expression, so an arithmetic
                        // item reaches ParseExpression through the parenthesis case, as in "(a +
                        // b) AS s".
                        var v = ParseValueExpression();

                        // A dotted identifier item is split so that its last part becomes the
                        // identifier and the part before it becomes Prefix: "t.col" gives col with
                        // prefix t, and "s.t.col" gives col with prefix t.
                        if (v is IdentifierExpression && ((IdentifierExpression)v).Identifier.Contains('.'))
                        {
                            var s = ((IdentifierExpression)v).Identifier.Split('.');
                            ((IdentifierExpression)v).Identifier = s[s.Length - 1];
                            cur.Prefix = s[s.Length - 1 - 1];
                        }

                        cur.Value = v;

                        // Item aliases follow the same rules as table aliases: AS is optional, and
                        // quoted aliases are unescaped.
                        if (_parser.Token == TokenKind.As || _parser.Token == TokenKind.Identifier || _parser.Token == TokenKind.IdentifierString)
                        {
                            if (_parser.Token == TokenKind.As)
                                _parser.Next();
                            if (_parser.Token == TokenKind.Identifier)
                                cur.Alias = _parser.Value;
                            else if (_parser.Token == TokenKind.IdentifierString)
                                cur.Alias = _parser.Value.Substring(1, _parser.Value.Length - 2).Replace("\"\"", "\"");
                            else
                                Error("Identifier expected");
                            _parser.Next();
                        }
                    }

                    if (_parser.Token != TokenKind.Comma)
                        break;
                    _parser.Next();
                } while (true);
            }
            
            // FROM may be left out only when the select list ends the whole input: "SELECT 1" gets
            // a single EmptyTableReferenceElement.
            if (_parser.Token == TokenKind.EOF)
            {
                select.From.Add(new EmptyTableReferenceElement());
                return select;
            }

            ExpectToken(TokenKind.From);
            _parser.Next();

            // Comma-separated references come first, and any joins are then appended to the same
            // From list, so "FROM a, b JOIN c ON x" gives [a, b, join c], where the join element
            // holds only its right-hand table.
            do
            {
                select.From.Add(ParseTableRef());
                if (_parser.Token != TokenKind.Comma)
                    break;
                _parser.Next();
            } while (true);
            
            while (_parser.Token == TokenKind.Join || _parser.Token == TokenKind.Natural || _parser.Token == TokenKind.Inner || 
                    _parser.Token == TokenKind.Left || _parser.Token == TokenKind.Right || _parser.Token == TokenKind.Full)
                select.From.Add(this.ParseJoin());

            // The optional clauses are read in the fixed order WHERE, GROUP BY, HAVING; any other
            // token (ORDER BY, UNION, ")" or EOF) is left for the caller.
            if (_parser.Token == TokenKind.Where)
                select.WhereClause = this.ParseWhere();
            if (_parser.Token == TokenKind.Group)
                select.GroupByClause = ParseGroupBy();
            if (_parser.Token == TokenKind.Having)
                select.HavingClause = ParseHaving();
            
            return select;
        }

        /// <summary>
        /// Entered on CORRESPONDING; BY followed by a parenthesised, comma-separated column list is
        /// optional, and without it the Corresponding list stays empty.
        /// </summary>
        private CorrespondingSpecElement ParseCorresponding()
        {
            var result = new CorrespondingSpecElement(_parser);
            _parser.Next();
            if (_parser.Token == TokenKind.By)
            {
                _parser.Next();
                ExpectToken(TokenKind.ParenthesisLeft);
                _parser.Next();
                do
                {
                    result.Corresponding.Add(this.ParseColumnName());
                    if (_parser.Token != TokenKind.Comma)
                    {
                        ExpectToken(TokenKind.ParenthesisRight);
                        _parser.Next();
                        break;
                    }
                    _parser.Next();
                } while (true);
            }
            return result;
        }

        /// <summary>
        /// A primary is either a parenthesised set expression, which may itself hold UNION or
        /// INTERSECT, or a single VALUES or SELECT block.
        /// </summary>
        private QueryExpression ParseSelectPrimary()
        {
            if (_parser.Token == TokenKind.ParenthesisLeft)
            {
                _parser.Next();
                var result = ParseSelectExpression();
                ExpectToken(TokenKind.ParenthesisRight);
                _parser.Next();
                return result;
            }

            return this.ParseSimpleTable();
        }

        /// <summary>
        /// INTERSECT binds tighter than UNION and EXCEPT and is left-associative; each new node
        /// takes the Position of its left operand. ALL and CORRESPONDING, in that order, may follow
        /// the keyword.
        /// </summary>
        private QueryExpression ParseSelectTerm()
        {
            var result = ParseSelectPrimary();
            while (_parser.Token == TokenKind.Intersect)
            {
                IntersectQueryTermExpression intersect = new IntersectQueryTermExpression(result.Position);
                intersect.Left = result;
                _parser.Next();
                if (_parser.Token == TokenKind.All)
                {
                    intersect.All = true;
                    _parser.Next();
                }
                if (_parser.Token == TokenKind.Corresponding)
                    intersect.Corresponding = ParseCorresponding();
                intersect.Right = ParseSelectPrimary();
                result = intersect;
            }
            return result;
        }

        /// <summary>
        /// UNION and EXCEPT share one left-associative level above INTERSECT: "a UNION b EXCEPT c"
        /// gives (a UNION b) EXCEPT c, and "a UNION b INTERSECT c" gives a UNION (b INTERSECT c).
        /// </summary>
        private QueryExpression ParseSelectExpression()
        {
            var result = ParseSelectTerm();
            do
            {
                if (_parser.Token == TokenKind.Union)
                {
                    UnionSelectExpression union = new UnionSelectExpression(result.Position);
                    union.Left = result;
                    _parser.Next();
                    if (_parser.Token == TokenKind.All)
                    {
                        union.All = true;
                        _parser.Next();
                    }
                    if (_parser.Token == TokenKind.Corresponding)
                        union.Corresponding = ParseCorresponding();
                    union.Right = ParseSelectTerm();
                    result = union;
                }
                else if (_parser.Token == TokenKind.Except)
                {
                    ExceptSelectExpression except = new ExceptSelectExpression(result.Position);
                    except.Left = result;
                    _parser.Next();
                    if (_parser.Token == TokenKind.All)
                    {
                        except.All = true;
                        _parser.Next();
                    }
                    if (_parser.Token == TokenKind.Corresponding)
                        except.Corresponding = ParseCorresponding();
                    except.Right = ParseSelectTerm();
                    result = except;
                } 
                else
                    break;
            } while (true);
            return result;
        }

        /// <summary>
        /// ORDER BY applies to the whole set expression: the result is wrapped in one
        /// OrderByQueryExpression that holds the sort keys in source order.
        /// </summary>
        private QueryExpression ParseSelect()
        {
            QueryExpression result = ParseSelectExpression();
            if (_parser.Token != TokenKind.Order)
                return result;
            
            _parser.Next();
            ExpectToken(TokenKind.By);
            _parser.Next();
            OrderByQueryExpression sortQuery = new OrderByQueryExpression(result.Position);
            sortQuery.Query = result;
            result = sortQuery;
            do
            {
                SortSpecificationElement sortItem = new SortSpecificationElement(_parser);
                sortQuery.Items.Add(sortItem);
                // A number key is a column ordinal, as in "ORDER BY 2". Int32.Parse failures, such
                // as a value beyond the int range, are caught and reported as a parse error at the
                // current token.
                if (_parser.Token == TokenKind.IntNumber)
                {
                    try
                    {
                        sortItem.KeyInt = Int32.Parse(_parser.Value);
                    }
                    catch (Exception)
                    {
                        Error("Invalid integer: {0}", _parser.Value);
                    }
                    _parser.Next();
                }
                else
                    sortItem.KeyColumn = ParseColumnName();
                
                // ASC or DESC is optional; without either, Order is not assigned here.
                if (_parser.Token == TokenKind.Asc)
                {
                    sortItem.Order = OrderSpecification.Asc;
                    _parser.Next();
                }
                else if (_parser.Token == TokenKind.Desc)
                {
                    sortItem.Order = OrderSpecification.Desc;
                    _parser.Next();
                }

                if (_parser.Token != TokenKind.Comma)
                    break;
                _parser.Next();
            } while (true);

            return result;
        }

        /// <summary>
        /// INSERT INTO name [(col, ...)] followed by a VALUES or SELECT block read by
        /// ParseSimpleTable, so no UNION or ORDER BY is read for the source; the statement must
        /// then end.
        /// </summary>
        private InsertQuery ParseInsert()
        {
            var result = new InsertQuery(_parser);
            _parser.Next();
            ExpectToken(TokenKind.Into);
            _parser.Next();
            result.TableName = ParseTableName();
            if (_parser.Token == TokenKind.ParenthesisLeft)
            {
                _parser.Next();
                do
                {
                    result.Columns.Add(this.ParseColumnName());
                    if (_parser.Token != TokenKind.Comma)
                    {
                        ExpectToken(TokenKind.ParenthesisRight);
                        _parser.Next();
                        break;
                    }
                    _parser.Next();
                } while (true);
            }
            result.Value = ParseSimpleTable();
            this.ExpectEOF();
            return result;
        }

        /// <summary>
        /// UPDATE name SET col = expr, ... [WHERE cond]; each assignment needs the "=" token, and
        /// the statement must then end.
        /// </summary>
        private UpdateQuery ParseUpdate()
        {
            var result = new UpdateQuery(_parser);
            _parser.Next();
            result.TableName = ParseTableName();
            ExpectToken(TokenKind.Set);
            _parser.Next();
            do
            {
                var set = new SetClauseElement(_parser);
                result.SetClause.Add(set);
                set.Field = ParseColumnName();
                ExpectToken(TokenKind.Equals);
                _parser.Next();
                set.Value = ParseExpression();
                if (_parser.Token != TokenKind.Comma)
                    break;
                _parser.Next();
            } while (true);
            if (_parser.Token == TokenKind.Where)
                result.Condition = ParseWhere();
            this.ExpectEOF();
            return result;
        }

        /// <summary>
        /// DELETE FROM name [WHERE cond], followed by the end of input.
        /// </summary>
        private DeleteQuery ParseDelete()
        {
            var result = new DeleteQuery(_parser);
            _parser.Next();
            ExpectToken(TokenKind.From);
            _parser.Next();
            result.TableName = ParseTableName();
            if (_parser.Token == TokenKind.Where)
                result.Condition = ParseWhere();
            this.ExpectEOF();
            return result;
        }

        /// <summary>
        /// The default statement path: a set expression with optional ORDER BY, which must use up
        /// all the input. A leading token other than SELECT, VALUES or "(" fails inside
        /// ParseSimpleTable.
        /// </summary>
        private SelectQuery ParseSelectRoot()
        {
            var result = new SelectQuery(_parser);
            result.Select = ParseSelect();
            this.ExpectEOF();
            return result;
        }

        /// <summary>
        /// Leaves the tokenizer null, so calling Parse on an instance built this way throws the
        /// "already parsed" exception.
        /// </summary>
        public SQLParser()
        {
        }

        /// <summary>
        /// Parse reads _parser.Token straight away without calling Next, so the tokenizer created
        /// here is relied on to already sit on the first token.
        /// </summary>
        public SQLParser(String sql) : this()
        {
            _parser = new Tokenizer(sql, true);
        }
        
        /// <summary>
        /// Takes effect only if set before Parse.
        /// </summary>
        public bool UnquotedIdentifierInUppercase 
        {
        	get { return _upperCaseIdentifiers; }
			set
			{
				_upperCaseIdentifiers = value;
			}
        }
        
        /// <summary>
        /// Null until Parse returns normally; a Parse that throws leaves it unset.
        /// </summary>
        public Query Query
        {
            get { return _query; }
        }

        /// <summary>
        /// Reads through _query without a null check, so it throws NullReferenceException unless
        /// Parse has completed.
        /// </summary>
        public QueryType QueryType
        {
            get
            {
                return _query.Type;
            }
        }

        public void Parse()
        {
			// The null tokenizer is the only guard: it marks an instance that has already been
			// parsed, and also one built with the parameterless constructor.
			if (_parser == null)
				throw new SqlParserException(0, 0, "Statement was already parsed");
        	
			switch (_parser.Token)
			{
				case TokenKind.Insert:
					_query = ParseInsert();
					break;
				case TokenKind.Update:
					_query = ParseUpdate();
					break;
				case TokenKind.Delete:
					_query = ParseDelete();
					break;
				// Every statement that does not start with INSERT, UPDATE or DELETE, including
				// VALUES and a parenthesised query, is parsed as a select.
				default:
					_query = ParseSelectRoot();
					break;
			}
			// Clearing the tokenizer only after a successful parse is what makes a second call
			// throw.
			_parser = null; 
        }

        /// <summary>
        /// One-shot helper: any SqlParserException or number-parsing exception reaches the caller
        /// unchanged, and on success the returned tree is the new instance's Query.
        /// </summary>
        public static Query Parse(String sql)
        {
            SQLParser parser = new SQLParser(sql);
            parser.Parse();
            return parser.Query;
        }
    }
}
