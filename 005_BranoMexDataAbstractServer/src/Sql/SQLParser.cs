/*
 * Turns an SQL text into a tree of query nodes by recursive descent over one Tokenizer held in
 * fParser. Parse looks at the first token and hands off to the INSERT, UPDATE or DELETE parser, or
 * else to the SELECT root. These descend through query expressions, table references, joins and
 * clauses, down to the expression levels: OR, AND, NOT, comparison, addition, multiplication,
 * unary sign and single operands. The parse methods share the tokenizer as one cursor: each starts
 * on its first token, advances with Next, and leaves the cursor on the first token it did not use.
 * Errors are raised as SQLParserException carrying the current token's row and column, and after a
 * successful Parse the tree sits in Query and the tokenizer is dropped.
 */
using System;
using System.Globalization;

namespace BranoMex.DataAbstract.Server.Sql
{
    public class SQLParser
    {
        /// <summary>
        /// Tokenizer shared as the single cursor by all parse methods. It is set only by the string
        /// constructor and cleared to null when Parse completes, which is what makes a second Parse
        /// call throw.
        /// </summary>
        private Tokenizer fParser;
        /// <summary>
        /// Root node of the finished tree, set by Parse on success and null until then.
        /// </summary>
        private Query fQuery;
        /// <summary>
        /// When true, ParseIdentifier folds unquoted identifier parts to upper case with the
        /// invariant culture. Table names, column names and aliases read elsewhere keep their
        /// spelling.
        /// </summary>
        private bool fUnquotedIdentifierInUppercase;
        #region Utilities

        /// <summary>
        /// Reads a Float token with the invariant culture, so the decimal separator is a period
        /// whatever the server locale is. NumberStyles.Float admits a sign, a decimal point and an
        /// exponent, so "1.5E2" gives 150; a value beyond the decimal range makes Decimal.Parse
        /// throw OverflowException.
        /// </summary>
        private decimal ParseFloatString(string value)
        {
            return Decimal.Parse(value, System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// Reads a Number token into a decimal rather than an integer type, so values larger than
        /// Int64 still parse, up to the decimal range.
        /// </summary>
        private decimal ParseIntString(string s)
        {
            return Decimal.Parse(s, System.Globalization.NumberFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// Drops the first and last character of the token and reads the rest as unsigned 64-bit
        /// hexadecimal, so a body of "FF" gives 255. The HexNumber style accepts no sign and no 0x
        /// prefix, and a value above UInt64.MaxValue throws OverflowException; any UInt64 fits
        /// exactly in decimal.
        /// </summary>
        private decimal ParseHexString(string s)
        {
            string hs = s.Substring(1, s.Length - 2);
            return UInt64.Parse(hs, System.Globalization.NumberStyles.HexNumber, System.Globalization.NumberFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// Drops the first and last character and reads the rest in base 2 with Convert.ToInt64, so
        /// a body of "101" gives 5. A character other than 0 or 1 throws FormatException from
        /// Convert.
        /// </summary>
        private decimal ParseBitString(string s)
        {
            return Convert.ToInt64(s.Substring(1, s.Length - 2), 2);
        }
        #endregion

        #region Error handling

        /// <summary>
        /// Looks ahead without consuming anything: it walks identifier, period, identifier and so
        /// on, and answers true only when a period is followed by an asterisk, as in t.* or s.t.*.
        /// Both exits put Current back where it was, so the caller reparses the same tokens. For
        /// t.a, or for a bare *, it returns false.
        /// </summary>
        private bool CurrentIsAsteriskIdentifier()
        {
            int position = fParser.Current;
            for (; ; )
            {
                if (fParser.TokVal == TokenKind.IdentifierString || fParser.TokVal == TokenKind.Identifier)
                {
                    fParser.Next();
                    if (fParser.TokVal != TokenKind.Period)
                    {
                        break;
                    }
                    fParser.Next();
                    if (fParser.TokVal == TokenKind.Asterisk)
                    {
                        fParser.Current = position;
                        return true;
                    }
                }
                else
                    break;
            }
            fParser.Current = position;
            return false;
        }

        /// <summary>
        /// Called at the end of each statement parser so that tokens left after a complete
        /// statement are rejected instead of ignored.
        /// </summary>
        void ExpectEOF()
        {
            if (fParser.TokVal != TokenKind.EOF)
                Error("End of expression expected");
        }

        /// <summary>
        /// Only checks the token; callers call Next themselves after a match. The message reports
        /// both the expected and the found token kind.
        /// </summary>
        void ExpectToken(TokenKind token)
        {
            if (fParser.TokVal != token)
                Error(String.Format("SQL Parser error: {0} token expected, {1} token found", token, fParser.TokVal));
        }

        /// <summary>
        /// Always throws, so code after a call to Error, or after a failing ExpectToken, is never
        /// reached. The reported position is that of the current token.
        /// </summary>
        private void Error(string message)
        {
            throw new SQLParserException(fParser.TokRow, fParser.TokCol, message);
        }

        /// <summary>
        /// Passes the format arguments on to SQLParserException. ParseSelect uses this overload for
        /// an ORDER BY number that does not fit Int32.
        /// </summary>
        private void Error(string message, params object[] args)
        {
            throw new SQLParserException(fParser.TokRow, fParser.TokCol, message, args);
        }
        #endregion

        #region Common false-terminals and dotted identifier
        /// <summary>
        /// Joins identifier tokens separated by periods into one string such as a.b.c, with no case
        /// folding. Quoted parts lose their delimiters and have doubled quotes collapsed. With
        /// supportAsterisk a * ends the path, so t.* gives "t.*". Any other token throws, because
        /// the else branch calls ExpectToken(Identifier) on a token that cannot match.
        /// </summary>
        private string ParseDottedIdentifier(bool supportAsterisk)
        {
            string result = String.Empty;
            for (; ; )
            {
                if (fParser.TokVal == TokenKind.Identifier)
                {
                    result += fParser.TokString;
                    fParser.Next();
                }
                else if (fParser.TokVal == TokenKind.IdentifierString)
                {
                    // Quoted identifier string is like this & escaped quotation marks inside it
                    result += fParser.TokString.Substring(1, fParser.TokString.Length - 2).Replace("\"\"", "\"");
                    fParser.Next();
                }
                else if (fParser.TokVal == TokenKind.Asterisk && supportAsterisk)
                {
                    result += "*";
                    fParser.Next();
                    break;
                }
                else
                {
                    ExpectToken(TokenKind.Identifier);
                }

                // The loop goes on only while a period follows; the period is kept in the result
                // and the next part is read.
                if (fParser.TokVal != TokenKind.Period)
                    break;
                result += ".";
                fParser.Next();
            }
            return result;
        }

        /// <summary>
        /// Table names come from ParseDottedIdentifier without asterisk support, so
        /// fUnquotedIdentifierInUppercase never changes them.
        /// </summary>
        private TableName ParseTableName()
        {
            TableName table = new TableName(fParser);
            table.Name = ParseDottedIdentifier(false);
            return table;
        }

        /// <summary>
        /// Column names in INSERT, UPDATE SET, CORRESPONDING BY and ORDER BY are read the same way
        /// as table names, with no case folding.
        /// </summary>
        private ColumnName ParseColumnName()
        {
            ColumnName column = new ColumnName(fParser);
            column.Name = ParseDottedIdentifier(false);
            return column;
        }
        #endregion

        #region Where & Having statements parser
        /// <summary>
        /// Called with the cursor on WHERE. It skips the keyword and reads one full condition, so
        /// AND and OR are allowed; SELECT, UPDATE and DELETE all use it.
        /// </summary>
        private WhereClause ParseWhere()
        {
            WhereClause whereClause = new WhereClause(fParser);
            fParser.Next();
            whereClause.Condition = ParseExpression();
            return whereClause;
        }

        /// <summary>
        /// Called on GROUP. BY is required, then one or more comma-separated expressions are stored
        /// in source order.
        /// </summary>
        private GroupByClause ParseGroupBy()
        {
            GroupByClause groupByClause = new GroupByClause(fParser);
            fParser.Next();
            ExpectToken(TokenKind.By);
            fParser.Next();
            for (; ; )
            {
                groupByClause.Conditions.Add(ParseExpression());
                if (fParser.TokVal != TokenKind.Comma)
                    break;
                fParser.Next();
            }
            return groupByClause;
        }

        /// <summary>
        /// Called on HAVING; it has the same shape as ParseWhere.
        /// </summary>
        private HavingClause ParseHaving()
        {
            HavingClause result = new HavingClause(fParser);
            fParser.Next();
            result.Condition = ParseExpression();
            return result;
        }
        #endregion

        #region Table reference and join clause parser
        /// <summary>
        /// Reads one FROM item: either a parenthesized query expression or a dotted table name,
        /// each with an optional alias written as AS name, a bare name or a quoted name. The
        /// subquery is read with ParseSelectExpression, so UNION, EXCEPT and INTERSECT work inside
        /// the parentheses but ORDER BY does not.
        /// </summary>
        private TableReference ParseTableRef()
        {
            TableReference result = null;
            if (fParser.TokVal == TokenKind.LeftParenthesis)
            {
                fParser.Next();
                TableSubqueryReference subRef = new TableSubqueryReference(fParser);
                subRef.Query = ParseSelectExpression();
                result = subRef;
                ExpectToken(TokenKind.RightParenthesis);
                fParser.Next();
                // Handle optional Range Variable name
                if (fParser.TokVal == TokenKind.As || fParser.TokVal == TokenKind.Identifier || fParser.TokVal == TokenKind.IdentifierString)
                {
                    // After AS a name is required. Without AS the condition above has already seen
                    // a name, so the Error branch is reached only when AS is followed by something
                    // else. Quoted aliases lose their outer quotes and have doubled quotes
                    // collapsed.
                    if (fParser.TokVal == TokenKind.As)
                        fParser.Next();
                    if (fParser.TokVal == TokenKind.Identifier)
                        (result as TableSubqueryReference).Alias = fParser.TokString;
                    else if (fParser.TokVal == TokenKind.IdentifierString)
                        (result as TableSubqueryReference).Alias = fParser.TokString.Substring(1, fParser.TokString.Length - 2).Replace("\"\"", "\"");
                    else
                        Error("Identifier expected");
                    fParser.Next();
                }
            }
            else
            {
                // The name is read before the alias, so "orders o" gives table orders with alias
                // o. ParseDottedIdentifier stops at the first token after a name that is not a
                // period.
                result = new TableNameReference(fParser, ParseDottedIdentifier(false));
                // Handle optional Range Variable name
                if (fParser.TokVal == TokenKind.As || fParser.TokVal == TokenKind.Identifier || fParser.TokVal == TokenKind.IdentifierString)
                {
                    if (fParser.TokVal == TokenKind.As)
                        fParser.Next();
                    if (fParser.TokVal == TokenKind.Identifier)
                        (result as TableNameReference).Alias = fParser.TokString;
                    else if (fParser.TokVal == TokenKind.IdentifierString)
                        (result as TableNameReference).Alias = fParser.TokString.Substring(1, fParser.TokString.Length - 2).Replace("\"\"", "\"");
                    else
                        Error("Identifier expected");
                    fParser.Next();
                }
            }
            return result;
        }

        /// <summary>
        /// Reads one join after the FROM list: optional NATURAL, an optional kind, JOIN, a table
        /// reference and an optional ON condition. LEFT, RIGHT and FULL become their Outer variants
        /// only when OUTER follows, so LEFT JOIN gives Left and LEFT OUTER JOIN gives LeftOuter.
        /// With no kind keyword, Type keeps the value TableJoinReference starts with.
        /// </summary>
        private TableJoinReference ParseJoin()
        {
            TableJoinReference result = new TableJoinReference(fParser);
            if (fParser.TokVal == TokenKind.Natural)
            {
                result.Natural = true;
                fParser.Next();
            }
            switch (fParser.TokVal)
            {
                case TokenKind.Inner:
                    result.Type = JoinType.Inner;
                    fParser.Next();
                    break;
                case TokenKind.Left:
                    fParser.Next();
                    if (fParser.TokVal == TokenKind.Outer)
                    {
                        result.Type = JoinType.LeftOuter;
                        fParser.Next();
                    }
                    else
                    {
                        result.Type = JoinType.Left;
                    }
                    break;
                case TokenKind.Right:
                    fParser.Next();
                    if (fParser.TokVal == TokenKind.Outer)
                    {
                        result.Type = JoinType.RightOuter;
                        fParser.Next();
                    }
                    else
                    {
                        result.Type = JoinType.Right;
                    }
                    break;
                case TokenKind.Full:
                    fParser.Next();
                    if (fParser.TokVal == TokenKind.Outer)
                    {
                        result.Type = JoinType.FullOuter;
                        fParser.Next();
                    }
                    else
                    {
                        result.Type = JoinType.Full;
                    }
                    break;
            }
            // Every path reaches this check, so a kind keyword or NATURAL without JOIN after it
            // throws.
            ExpectToken(TokenKind.Join);
            fParser.Next();
            result.Table = ParseTableRef();
            // ON is optional, so Condition stays unset for a join written without it.
            if (fParser.TokVal == TokenKind.On)
            {
                fParser.Next();
                result.Condition = ParseExpression();
            }
            return result;
        }

        #endregion

        #region Expressions parser

        /// <summary>
        /// Top expression level, where AND binds tighter than OR and both group to the left. For a
        /// AND b OR c AND d, the first loop makes And(a, b); the OR loop then reads c, and its
        /// inner loop folds in d to give And(c, d). The result is Or(And(a, b), And(c, d)).
        /// </summary>
        private Expression ParseExpression()
        {
            Expression result = ParseNotExpression();
            while (fParser.TokVal == TokenKind.And)
            {
                fParser.Next();
                result = new BinaryExpression(fParser, BinaryOperator.And, result, ParseNotExpression());
            }
            while (fParser.TokVal == TokenKind.Or)
            {
                fParser.Next();
                Expression a = ParseNotExpression(); ;
                while (fParser.TokVal == TokenKind.And)
                {
                    fParser.Next();
                    a = new BinaryExpression(fParser, BinaryOperator.And, a, ParseNotExpression());
                }
                result = new BinaryExpression(fParser, BinaryOperator.Or, result, a);
            }
            return result;
        }

        /// <summary>
        /// A run of leading NOTs toggles a flag, so NOT NOT x yields x with no Not node. EXISTS
        /// takes a whole query; otherwise a comparison is read and the postfix predicates LIKE,
        /// BETWEEN, IN, IS [NOT] NULL, NOT BETWEEN and NOT IN are applied left to right. Any Not
        /// node wraps the finished result, so NOT a LIKE b becomes Not(Like(a, b)).
        /// </summary>
        private Expression ParseNotExpression()
        {
            bool not = false;
            while (fParser.TokVal == TokenKind.Not)
            {
                fParser.Next();
                not = !not;
            }
            Expression result;
            if (fParser.TokVal == TokenKind.Exists)
            {
                fParser.Next();
                UnaryExpression e = new UnaryExpression(fParser);
                e.Operator = UnaryOperator.Exists;
                // The query is read by ParseSelect, so it can be parenthesized, combined with
                // UNION, EXCEPT or INTERSECT, and followed by ORDER BY.
                e.Value = ParseSelect();
                result = e;
            }
            else
            {
                result = ParseCompareExpression();
                while (fParser.TokVal == TokenKind.Not || fParser.TokVal == TokenKind.Like || fParser.TokVal == TokenKind.Between ||
                       fParser.TokVal == TokenKind.In    || fParser.TokVal == TokenKind.Is)
                {
                    BinaryOperator k;
                    if (fParser.TokVal == TokenKind.Not)
                    {
                        // NOT here is a lookahead, because only NOT BETWEEN and NOT IN belong to
                        // this level. For any other following token the cursor goes back to the
                        // NOT and the loop stops, leaving the NOT for the caller.
                        int curPos = fParser.Current;
                        fParser.Next();
                        if (fParser.TokVal == TokenKind.Between)
                            k = BinaryOperator.NotBetween;
                        else if (fParser.TokVal == TokenKind.In)
                            k = BinaryOperator.NotIn;
                        else
                        {
                            fParser.Current = curPos;
                            break;
                        }
                        fParser.Next();
                    }
                    else if (fParser.TokVal == TokenKind.Like)
                    {
                        k = BinaryOperator.Like;
                        fParser.Next();
                    }
                    else if (fParser.TokVal == TokenKind.Between)
                    {
                        k = BinaryOperator.Between;
                        fParser.Next();
                    }
                    else if (fParser.TokVal == TokenKind.In)
                    {
                        k = BinaryOperator.In;
                        fParser.Next();
                    }
                    else if (fParser.TokVal == TokenKind.Is)
                    {
                        // IS must be followed by NULL or by NOT NULL. These build a
                        // UnaryExpression over the left side instead of a binary node, so there is
                        // no right operand to read.
                        fParser.Next();
                        if (fParser.TokVal == TokenKind.Not)
                        {
                            fParser.Next();
                            ExpectToken(TokenKind.Null);
                            fParser.Next();
                            k = BinaryOperator.IsNotNull;
                        }
                        else
                        {
                            ExpectToken(TokenKind.Null);
                            fParser.Next();
                            k = BinaryOperator.IsNull;
                        }
                    }
                    else
                    {
                        break;
                    }
                    // IsNull and IsNotNull are BinaryOperator values used only to choose the unary
                    // form. Every other operator reads its right operand with
                    // ParseCompareExpression, so in x IN (1, 2) the right side is a ValueList,
                    // built by the parenthesis case of ParseValueExpression.
                    switch (k)
                    {
                        case BinaryOperator.IsNotNull:
                            UnaryExpression ee = new UnaryExpression(fParser);
                            ee.Operator = UnaryOperator.IsNotNull;
                            ee.Value = result;
                            result = ee;
                            break;
                        case BinaryOperator.IsNull:
                            UnaryExpression ra = new UnaryExpression(fParser);
                            ra.Operator = UnaryOperator.IsNull;
                            ra.Value = result;
                            result = ra;
                            break;
                        default:
                            result = new BinaryExpression(fParser, k, result, ParseCompareExpression());
                            break;
                    }
                }
            }
            if (not)
            {
                UnaryExpression e = new UnaryExpression(fParser);
                e.Operator = UnaryOperator.Not;
                e.Value = result;
                result = e;
            }
            return result;
        }

        /// <summary>
        /// Comparison level. It reads additions and folds Equals, NotEquals, LessThan,
        /// LessThanOrEquals, GreaterThan and GreaterThanOrEquals from left to right, so a = b = c
        /// becomes Equals(Equals(a, b), c). Each token the while condition admits has a case below,
        /// so op is always assigned before use.
        /// </summary>
        private Expression ParseCompareExpression()
        {
            Expression result = ParseAdditionExpression();
            while (fParser.TokVal == TokenKind.Equals || fParser.TokVal == TokenKind.NotEquals ||
                   fParser.TokVal == TokenKind.LessThan || fParser.TokVal == TokenKind.LessThanOrEquals ||
                   fParser.TokVal == TokenKind.GreaterThan || fParser.TokVal == TokenKind.GreaterThanOrEquals)
            {
                BinaryOperator op = new BinaryOperator();
                switch (fParser.TokVal)
                {
                    case TokenKind.Equals: op = BinaryOperator.Equals; break;
                    case TokenKind.LessThan: op = BinaryOperator.LessThan; break;
                    case TokenKind.GreaterThan: op = BinaryOperator.GreaterThan; break;
                    case TokenKind.NotEquals: op = BinaryOperator.NotEquals; break;
                    case TokenKind.LessThanOrEquals: op = BinaryOperator.LessOrEqualThan; break;
                    case TokenKind.GreaterThanOrEquals: op = BinaryOperator.GreaterOrEqualThan; break;
                }
                fParser.Next();
                Expression right = ParseAdditionExpression();
                result = new BinaryExpression(fParser, op, result, right);
            }
            return result;
        }

        /// <summary>
        /// Addition level. Plus, minus and the concatenation operator share one precedence and
        /// group to the left, so a - b + c becomes Plus(Minus(a, b), c).
        /// </summary>
        private Expression ParseAdditionExpression()
        {
            Expression result = ParseMultiplyExpression();
            while (fParser.TokVal == TokenKind.PlusSign || fParser.TokVal == TokenKind.MinusSign ||
                   fParser.TokVal == TokenKind.ConcatenationOperator)
            {
                BinaryOperator op = new BinaryOperator();
                switch (fParser.TokVal)
                {
                    case TokenKind.PlusSign: op = BinaryOperator.Plus; break;
                    case TokenKind.MinusSign: op = BinaryOperator.Minus; break;
                    case TokenKind.ConcatenationOperator: op = BinaryOperator.Concat; break;
                }
                fParser.Next();
                result = new BinaryExpression(fParser, op, result, ParseMultiplyExpression());
            }
            return result;
        }

        /// <summary>
        /// Multiplication level. Asterisk, solidus and percent group to the left over unary terms,
        /// so a * b / c becomes Divide(Multiply(a, b), c).
        /// </summary>
        private Expression ParseMultiplyExpression()
        {
            Expression result = ParseUnaryExpression();
            while (fParser.TokVal == TokenKind.Asterisk || fParser.TokVal == TokenKind.Solidus || fParser.TokVal == TokenKind.Percent)
            {
                BinaryOperator op = new BinaryOperator();
                switch (fParser.TokVal)
                {
                    case TokenKind.Asterisk: op = BinaryOperator.Multiply; break;
                    case TokenKind.Solidus: op = BinaryOperator.Divide; break;
                    case TokenKind.Percent: op = BinaryOperator.Mod; break;
                }
                fParser.Next();
                result = new BinaryExpression(fParser, op, result, ParseUnaryExpression());
            }
            return result;
        }

        /// <summary>
        /// Builds a chain for leading signs. exprTop is the outermost node and insertAfter the
        /// innermost so far, and each new sign becomes the Value of the one before it. For - + x
        /// the result is Minus(Plus(x)); with no sign the operand is returned as it is.
        /// </summary>
        private Expression ParseUnaryExpression()
        {
            Expression insertAfter = null;
            Expression exprTop = null;
            while (fParser.TokVal == TokenKind.PlusSign || fParser.TokVal == TokenKind.MinusSign)
            {
                UnaryExpression e = new UnaryExpression(fParser);
                e.Operator = fParser.TokVal == TokenKind.PlusSign ? UnaryOperator.Plus : UnaryOperator.Minus;
                if (exprTop == null)
                    exprTop = e;
                else
                    (insertAfter as UnaryExpression).Value = e;
                insertAfter = e;
                fParser.Next();
            }
            Expression result = ParseValueExpression();
            if (exprTop == null)
                exprTop = result;
            else
                (insertAfter as UnaryExpression).Value = result;
            return exprTop;
        }

        /// <summary>
        /// Reads one operand: names and function calls, parameters, literals, keyword functions,
        /// aggregates, BETWEEN forms, parenthesized expressions, value lists and subqueries. Each
        /// case leaves the cursor on the token after the operand, and a token that starts none of
        /// them throws "Expression expected".
        /// </summary>
        private Expression ParseValueExpression()
        {
            Expression result;
            switch (fParser.TokVal)
            {
                case TokenKind.Identifier:
                case TokenKind.IdentifierString:
                    {
                        // ParseIdentifier applies the upper-case setting, so it fixes the stored
                        // spelling. A following ( turns the name into a call; any other token
                        // makes it a plain identifier.
                        string ident = ParseIdentifier();
                        if (fParser.TokVal == TokenKind.LeftParenthesis)
                        {
                            CustomFunctionExpression cf = new CustomFunctionExpression(fParser);
                            cf.Identifier = ident;
                            result = cf;
                            fParser.Next();
                            // An immediate ) means an empty argument list. Otherwise arguments are
                            // read until ), with a comma required between them, and the Next after
                            // the loop skips that ).
                            if (fParser.TokVal != TokenKind.RightParenthesis)
                            {
                                for (; ; )
                                {
                                    (result as CustomFunctionExpression).Parameters.Add(ParseExpression());
                                    if (fParser.TokVal == TokenKind.RightParenthesis)
                                        break;
                                    ExpectToken(TokenKind.Comma);
                                    fParser.Next();
                                }
                            }
                            fParser.Next();
                        }
                        else
                        {
                            IdentifierExpression inp = new IdentifierExpression(fParser);
                            inp.Identifier = ident; 
                            result = inp;
                        }
                    }
                    break;
                case TokenKind.Parameter:
                    {
                        ParameterExpression pe = new ParameterExpression(fParser);
                        // Only the first character of the token is dropped, unlike the quoted
                        // cases that also drop the last one. Doubled single quotes in the rest are
                        // collapsed to one.
                        pe.Identifier = fParser.TokString.Substring(1, fParser.TokString.Length-1).Replace("''", "'");
                        result = pe;
                        fParser.Next();
                    }
                    break;
                case TokenKind.Number:
                    {
                        NumberExpression ne = new NumberExpression(fParser);
                        // Integer, float, bit and hex literals all become a NumberExpression
                        // holding a decimal, so later code cannot tell how the number was written.
                        ne.Value = ParseIntString(fParser.TokString);
                        result = ne;
                        fParser.Next();
                    }
                    break;
                case TokenKind.Float:
                    {
                        NumberExpression ne = new NumberExpression(fParser);
                        ne.Value = ParseFloatString(fParser.TokString);
                        result = ne;
                        fParser.Next();
                    }
                    break;
                case TokenKind.BitString:
                    {
                        NumberExpression ne = new NumberExpression(fParser);
                        ne.Value = ParseBitString(fParser.TokString);
                        result = ne;
                        fParser.Next();
                    }
                    break;
                case TokenKind.HexString:
                    {
                        NumberExpression ne = new NumberExpression(fParser);
                        ne.Value = ParseHexString(fParser.TokString);
                        result = ne;
                        fParser.Next();
                    }
                    break;
                case TokenKind.String:
                case TokenKind.AltString:
                    {
                        StringExpression se = new StringExpression(fParser);
                        // Both string token kinds lose their first and last character and have
                        // doubled single quotes collapsed, so the token 'it''s' yields it's.
                        se.Value = fParser.TokString.Substring(1, fParser.TokString.Length - 2).Replace("''", "'");
                        result = se;
                        fParser.Next();
                    }
                    break;
                // NULL, TRUE, FALSE and UNKNOWN each become a ValueExpression that differs only in
                // Type.
                case TokenKind.Null:
                    {
                        ValueExpression ve = new ValueExpression(fParser);
                        ve.Type = ValueType.Null;
                        result = ve;
                        fParser.Next();
                    }
                    break;
                case TokenKind.True:
                    {
                        ValueExpression ve = new ValueExpression(fParser);
                        ve.Type = ValueType.True;
                        result = ve;
                        fParser.Next();
                    }
                    break;
                case TokenKind.False:
                    {
                        ValueExpression ve = new ValueExpression(fParser);
                        ve.Type = ValueType.False;
                        result = ve;
                        fParser.Next();
                    }
                    break;
                case TokenKind.Unknown:
                    {
                        ValueExpression ve = new ValueExpression(fParser);
                        ve.Type = ValueType.Unknown; 
                        result = ve;
                        fParser.Next();
                    }
                    break;
                case TokenKind.Cast:
                    {
                        // CAST ( expr AS name ). The target type name goes through
                        // ParseIdentifier, so it may be dotted or quoted, and it is upper-cased
                        // when the flag is set.
                        result = new CastExpression(fParser);
                        fParser.Next();
                        ExpectToken(TokenKind.LeftParenthesis);
                        fParser.Next();
                        (result as CastExpression).Value = ParseExpression();
                        ExpectToken(TokenKind.As);
                        fParser.Next();
                        (result as CastExpression).TargetName = new TypeName(fParser); (result as CastExpression).TargetName.Name = ParseIdentifier();
                        ExpectToken(TokenKind.RightParenthesis);
                        fParser.Next();
                    } break;
                case TokenKind.Substring:
                    {
                        // SUBSTRING ( value FROM start [FOR length] ). Length stays unset when FOR
                        // is absent.
                        SubstringFunctionExpression e = new SubstringFunctionExpression(fParser);
                        fParser.Next();
                        ExpectToken(TokenKind.LeftParenthesis);
                        fParser.Next();
                        e.Value = ParseExpression();
                        ExpectToken(TokenKind.From);
                        fParser.Next();
                        e.StartPos = ParseExpression();
                        if (fParser.TokVal == TokenKind.For)
                        {
                            fParser.Next();
                            e.Length = ParseExpression();
                        }
                        ExpectToken(TokenKind.RightParenthesis);
                        fParser.Next();
                        result = e;
                    }
                    break;
                case TokenKind.CurrentDate:
                    {
                        SimpleFunctionExpression e = new SimpleFunctionExpression(fParser);
                        e.Kind = SimpleFunctionKind.CurrentDate;
                        result = e;
                        fParser.Next();
                    }
                    break;
                case TokenKind.CurrentTime:
                    {
                        SimpleFunctionExpression e = new SimpleFunctionExpression(fParser);
                        e.Kind = SimpleFunctionKind.CurrentTime;
                        result = e;
                        fParser.Next();
                    }
                    break;
                case TokenKind.CurrentTimestamp:
                    {
                        SimpleFunctionExpression e = new SimpleFunctionExpression(fParser);
                        e.Kind = SimpleFunctionKind.CurrentTimeStamp;
                        result = e;
                        fParser.Next();
                    }
                    break;
                // Each of these keyword functions takes one argument in parentheses. The Length
                // and CharLength tokens map to the same CharLength kind, so both spellings produce
                // identical nodes.
                case TokenKind.LCase:
                case TokenKind.UCase:
                case TokenKind.Length:
                case TokenKind.CharLength:
                case TokenKind.BitLength:
                case TokenKind.OctetLength:
                    {
                        SimpleFunctionExpression e = new SimpleFunctionExpression(fParser);
                        switch (fParser.TokVal)
                        {
                            case TokenKind.LCase:
                                e.Kind = SimpleFunctionKind.Lower;
                                break;
                            case TokenKind.UCase:
                                e.Kind = SimpleFunctionKind.Upper;
                                break;
                            case TokenKind.Length:
                                e.Kind = SimpleFunctionKind.CharLength;
                                break;
                            case TokenKind.CharLength:
                                e.Kind = SimpleFunctionKind.CharLength;
                                break;
                            case TokenKind.BitLength:
                                e.Kind = SimpleFunctionKind.BitLength;
                                break;
                            case TokenKind.OctetLength:
                                e.Kind = SimpleFunctionKind.OctetLength;
                                break;
                        }
                        fParser.Next();
                        ExpectToken(TokenKind.LeftParenthesis);
                        fParser.Next();
                        e.Value = ParseExpression();
                        ExpectToken(TokenKind.RightParenthesis);
                        fParser.Next();
                        result = e;
                    }
                    break;
                case TokenKind.Avg:
                case TokenKind.Sum:
                case TokenKind.Count:
                case TokenKind.Max:
                case TokenKind.Min:
                    // The aggregate parser is entered with the cursor still on the function
                    // keyword.
                    result = ParseAggregateFunction();
                    break;
                // A BETWEEN token at the start of an operand reads two full expressions separated
                // by AND into a BetweenExpression.
                case TokenKind.Between:
                    {
                        fParser.Next();
                        BetweenExpression bt = new BetweenExpression(fParser);
                        bt.Left = ParseExpression();
                        ExpectToken(TokenKind.And);
                        fParser.Next();
                        bt.Right = ParseExpression();
                        result = bt;
                    }
                    break;
                case TokenKind.Trim:
                    {
                        // TRIM ( [LEADING|TRAILING|BOTH] expr [FROM expr] ); without a kind
                        // keyword, Kind keeps its initial value. When FROM follows, the first
                        // expression was the character to remove, so it moves to Char and the
                        // second becomes Value. TRIM(LEADING 'x' FROM name) gives Char 'x' and
                        // Value name.
                        TrimFunctionExpression e = new TrimFunctionExpression(fParser);
                        fParser.Next();
                        ExpectToken(TokenKind.LeftParenthesis);
                        fParser.Next();
                        if (fParser.TokVal == TokenKind.Leading)
                        {
                            e.Kind = TrimKind.Leading;
                            fParser.Next();
                        }
                        else if (fParser.TokVal == TokenKind.Trailing)
                        {
                            e.Kind = TrimKind.Trailing;
                            fParser.Next();
                        }
                        else if (fParser.TokVal == TokenKind.Both)
                        {
                            e.Kind = TrimKind.Both;
                            fParser.Next();
                        }
                        e.Value = ParseExpression();
                        if (fParser.TokVal == TokenKind.From)
                        {
                            fParser.Next();
                            e.Char = e.Value;
                            e.Value = ParseExpression();
                        }
                        ExpectToken(TokenKind.RightParenthesis);
                        fParser.Next();
                        result = e;
                    }
                    break;
                // A ( opens a subquery when SELECT follows, and that subquery is read without
                // ORDER BY. Otherwise one expression is read, and a comma turns it into a
                // ValueList: (1, 2, 3) is a ValueList of three items, while (a) is just a. Both
                // paths must end on ).
                case TokenKind.LeftParenthesis:
                    fParser.Next();
                    if (fParser.TokVal == TokenKind.Select)
                    {
                        result = ParseSelectExpression();
                    }
                    else
                    {
                        result = ParseExpression();
                        if (fParser.TokVal == TokenKind.Comma)
                        {
                            ValueList aList = new ValueList(fParser);
                            aList.Items.Add(result);
                            result = aList;
                            // The Next at the top of the loop skips the comma that ended the
                            // previous item.
                            for (; ; )
                            {
                                fParser.Next();
                                aList.Items.Add(ParseExpression());
                                if (fParser.TokVal != TokenKind.Comma)
                                    break;
                            }
                        }
                    }
                    ExpectToken(TokenKind.RightParenthesis);
                    fParser.Next();
                    break;
                default:
                    throw new SQLParserException(fParser.TokRow, fParser.TokCol, "Expression expected");
            }
            return result;
        }

        /// <summary>
        /// Called on AVG, SUM, COUNT, MAX or MIN. DISTINCT or ALL right after the ( switches Kind
        /// to the matching variant, so COUNT(DISTINCT x) is CountDistinct and plain COUNT(x) stays
        /// Count. The argument is either *, which sets AsteriskValue and leaves Value unset, or one
        /// full expression.
        /// </summary>
        private Expression ParseAggregateFunction()
        {
            SetFunctionExpression setFunc = new SetFunctionExpression(fParser);
            switch (fParser.TokVal)
            {
                case TokenKind.Avg:
                    setFunc.Kind = SetFunctionKind.Avg;
                    break;
                case TokenKind.Sum:
                    setFunc.Kind = SetFunctionKind.Sum;
                    break;
                case TokenKind.Count:
                    setFunc.Kind = SetFunctionKind.Count;
                    break;
                case TokenKind.Max:
                    setFunc.Kind = SetFunctionKind.Max;
                    break;
                case TokenKind.Min:
                    setFunc.Kind = SetFunctionKind.Min;
                    break;
            }
            fParser.Next();
            ExpectToken(TokenKind.LeftParenthesis);
            fParser.Next();
            if (fParser.TokVal == TokenKind.Distinct)
            {
                fParser.Next();
                switch (setFunc.Kind)
                {
                    case SetFunctionKind.Avg:
                        setFunc.Kind = SetFunctionKind.AvgDistinct;
                        break;
                    case SetFunctionKind.Sum:
                        setFunc.Kind = SetFunctionKind.SumDistinct;
                        break;
                    case SetFunctionKind.Count:
                        setFunc.Kind = SetFunctionKind.CountDistinct;
                        break;
                    case SetFunctionKind.Max:
                        setFunc.Kind = SetFunctionKind.MaxDistinct;
                        break;
                    case SetFunctionKind.Min:
                        setFunc.Kind = SetFunctionKind.MinDistinct;
                        break;
                }
            }
            else if (fParser.TokVal == TokenKind.All)
            {
                fParser.Next();
                switch (setFunc.Kind)
                {
                    case SetFunctionKind.Avg:
                        setFunc.Kind = SetFunctionKind.AvgAll;
                        break;
                    case SetFunctionKind.Sum:
                        setFunc.Kind = SetFunctionKind.SumAll;
                        break;
                    case SetFunctionKind.Count:
                        setFunc.Kind = SetFunctionKind.CountAll;
                        break;
                    case SetFunctionKind.Max:
                        setFunc.Kind = SetFunctionKind.MaxAll;
                        break;
                    case SetFunctionKind.Min:
                        setFunc.Kind = SetFunctionKind.MinAll;
                        break;
                }
            }
            if (fParser.TokVal == TokenKind.Asterisk)
            {
                fParser.Next();
                setFunc.AsteriskValue = true;
            }
            else
            {
                setFunc.Value = ParseExpression();
            }
            ExpectToken(TokenKind.RightParenthesis);
            fParser.Next();
            // OVER is accepted only with empty parentheses. HasOverClause records it and nothing
            // inside is parsed, so any content between the parentheses fails the ) check.
            if (fParser.TokVal == TokenKind.Over)
            {
                setFunc.HasOverClause = true;
                fParser.Next();
                ExpectToken(TokenKind.LeftParenthesis);
                fParser.Next();
                ExpectToken(TokenKind.RightParenthesis);
                fParser.Next();
            }
            return setFunc;
        }
        #endregion

        #region Select statement

        /// <summary>
        /// Reads a name that may be dotted, such as s.t.col, for ParseValueExpression and CAST.
        /// Quoted parts keep everything between their outer delimiters, doubled quotes included,
        /// unlike ParseDottedIdentifier. Unquoted parts are upper-cased with the invariant culture
        /// when fUnquotedIdentifierInUppercase is set, so my."Col" becomes MY.Col.
        /// </summary>
        private string ParseIdentifier()
        {
            string result = String.Empty;
            for (; ; )
            {
                if (fParser.TokVal == TokenKind.IdentifierString)
                {
                    result += fParser.TokString.Substring(1, fParser.TokString.Length - 2);
                }
                else if (fParser.TokVal == TokenKind.Identifier)
                {
                    if (fUnquotedIdentifierInUppercase)
                    {
                        result += fParser.TokString.ToUpperInvariant();
                    }
                    else
                    {
                        result += fParser.TokString;
                    }
                }
                else
                {
                    // Always throws here, since the current token is not an identifier.
                    ExpectToken(TokenKind.Identifier);
                }
                fParser.Next();
                if (fParser.TokVal != TokenKind.Period)
                    break;
                result += ".";
                fParser.Next();
            }
            return result;
        }

        /// <summary>
        /// Reads one query block: a VALUES row constructor, or a SELECT with optional TOP and SKIP,
        /// an optional ALL or DISTINCT, the select list, FROM with its comma list and joins, then
        /// optional WHERE, GROUP BY and HAVING in that fixed order. Any other starting token
        /// throws. UNION, INTERSECT, EXCEPT and ORDER BY are handled by the callers above it.
        /// </summary>
        private SimpleTable ParseSimpleTable()
        {
            if (fParser.TokVal != TokenKind.Values && fParser.TokVal != TokenKind.Select)
                Error("VALUES or SELECT expected");
            if (fParser.TokVal == TokenKind.Values)
            {
                ValueConstructor result = new ValueConstructor(fParser);
                // Next is called once past VALUES and once past each comma between rows, so each
                // pass starts on "(". "VALUES (1, 2), (3, 4)" gives two ValueLists of two
                // items each.
                fParser.Next();
                for (; ; )
                {
                    ValueList e = new ValueList(fParser);
                    result.Items.Add(e);
                    ExpectToken(TokenKind.LeftParenthesis);
                    fParser.Next();
                    for (; ; )
                    {
                        e.Items.Add(ParseExpression());
                        if (fParser.TokVal != TokenKind.Comma)
                        {
                            ExpectToken(TokenKind.RightParenthesis);
                            fParser.Next();
                            break;
                        }
                        fParser.Next();
                    }
                    if (fParser.TokVal != TokenKind.Comma)
                        break;
                    fParser.Next();
                }
                return result;
            }
            // From here on the block is a SELECT; the Next skips the SELECT keyword.
            Select selItem = new Select(fParser);
            fParser.Next();
            // TOP must come before SKIP. Each is read by ParseValueExpression, so its count is one
            // operand, such as 10, a parameter or a parenthesized expression.
            if (fParser.TokVal == TokenKind.Top)
            {
                fParser.Next();
                selItem.Top = ParseValueExpression();
            }
            if (fParser.TokVal == TokenKind.Skip)
            {
                fParser.Next();
                selItem.Skip = ParseValueExpression();
            }
            if (fParser.TokVal == TokenKind.All)
            {
                selItem.Qualifier = SelectQualifier.All;
                fParser.Next();
            }
            else if (fParser.TokVal == TokenKind.Distinct)
            {
                selItem.Qualifier = SelectQualifier.Distinct;
                fParser.Next();
            }
            // A leading * is the whole list and no further items are read. SELECT *, a therefore
            // stops at the comma and fails the FROM check.
            if (fParser.TokVal == TokenKind.Asterisk)
            {
                selItem.Items.Add(new AsteriskSelectItem(fParser) { Value = "*" });
                fParser.Next();
            }
            else
            {
                for (; ; )
                {
                    // Reached only for items after the first, since a first * has already been
                    // taken above.
                    if (fParser.TokVal == TokenKind.Asterisk)
                        Error("* not allowed in SELECT after the first item");
                    // Qualified asterisks such as t.* are found by lookahead first, because
                    // ParseIdentifier would throw on the asterisk after the period.
                    if (CurrentIsAsteriskIdentifier())
                    {
                        selItem.Items.Add(new AsteriskSelectItem(fParser) { Value = ParseDottedIdentifier(true) });
                    }
                    else
                    {
                        ExpressionSelectItem exprItem = new ExpressionSelectItem(fParser);
                        selItem.Items.Add(exprItem);
                        // Each item is a single operand from ParseValueExpression, so an item with
                        // an operator at top level, such as a + b, is accepted only inside
                        // parentheses.
                        Expression expr = ParseValueExpression();
                        if (expr is IdentifierExpression)
                        {
                            string idt = (expr as IdentifierExpression).Identifier;
                            // A dotted name is split: the last part stays as the identifier and
                            // the part before it becomes Prefix. t.col gives Prefix t, and s.t.col
                            // also gives Prefix t, with s dropped from the item.
                            if (idt.Contains("."))
                            {
                                var dots = idt.Split('.');
                                (expr as IdentifierExpression).Identifier = dots[dots.Length - 1];
                                exprItem.Prefix = dots[dots.Length - 1-1];
                            } 
                        }
                        exprItem.Value = expr;
                        // The alias may follow with or without AS, and it is kept as written, with
                        // no upper-casing.
                        if (fParser.TokVal == TokenKind.As || fParser.TokVal == TokenKind.Identifier || fParser.TokVal == TokenKind.IdentifierString)
                        {
                            if (fParser.TokVal == TokenKind.As)
                                fParser.Next();
                            if (fParser.TokVal == TokenKind.Identifier)
                                exprItem.Alias = fParser.TokString;
                            else if (fParser.TokVal == TokenKind.IdentifierString)
                                exprItem.Alias = fParser.TokString.Substring(1, fParser.TokString.Length - 2).Replace("\"\"", "\"");
                            else
                                Error("Identifier expected");
                            fParser.Next();
                        }
                    }
                    if (fParser.TokVal != TokenKind.Comma)
                        break;
                    fParser.Next();
                }
            }
            // FROM is required for SELECT. Its comma-separated table references come first, and
            // any joins are appended to the same From list after them, in source order.
            ExpectToken(TokenKind.From);
            fParser.Next();
            for (; ; )
            {
                selItem.From.Add(ParseTableRef());
                if (fParser.TokVal != TokenKind.Comma)
                    break;
                fParser.Next();
            }
            while (fParser.TokVal == TokenKind.Join || fParser.TokVal == TokenKind.Natural ||
                   fParser.TokVal == TokenKind.Inner || fParser.TokVal == TokenKind.Left ||
                   fParser.TokVal == TokenKind.Right || fParser.TokVal == TokenKind.Full)
            {
                selItem.From.Add(ParseJoin());
            }
            // WHERE, GROUP BY and HAVING are each checked once, in this order; a clause written
            // out of this order is not consumed here and is left for the caller.
            if (fParser.TokVal == TokenKind.Where)
                selItem.WhereClause = ParseWhere();
            if (fParser.TokVal == TokenKind.Group)
                selItem.GroupByClause = ParseGroupBy();
            if (fParser.TokVal == TokenKind.Having)
                selItem.HavingClause = ParseHaving();
            return selItem;
        }

        /// <summary>
        /// Called on CORRESPONDING. BY (col, ...) is optional, and without it no columns are added.
        /// </summary>
        private CurrespondingSpec ParseCorresponding()
        {
            CurrespondingSpec result = new CurrespondingSpec(fParser);
            fParser.Next();
            if (fParser.TokVal == TokenKind.By)
            {
                fParser.Next();
                ExpectToken(TokenKind.LeftParenthesis);
                fParser.Next();
                for (; ; )
                {
                    result.Corresponding.Add(ParseColumnName());
                    if (fParser.TokVal != TokenKind.Comma)
                    {
                        ExpectToken(TokenKind.RightParenthesis);
                        fParser.Next();
                        break;
                    }
                    fParser.Next();
                }
            }
            return result;
        }

        /// <summary>
        /// A ( here starts a nested query expression, so (A UNION B) INTERSECT C groups as written.
        /// Anything else must be a VALUES or SELECT block.
        /// </summary>
        private QueryExpression ParseSelectPrimary()
        {
            if (fParser.TokVal == TokenKind.LeftParenthesis)
            {
                fParser.Next();
                QueryExpression result = ParseSelectExpression();
                ExpectToken(TokenKind.RightParenthesis);
                fParser.Next();
                return result;
            }
            else
            {
                return ParseSimpleTable();
            }
        }

        /// <summary>
        /// INTERSECT binds tighter than UNION and EXCEPT and groups to the left. Its node is an
        /// IntersectQueryTerm placed at the position of the left operand.
        /// </summary>
        private QueryExpression ParseSelectTerm()
        {
            QueryExpression result = ParseSelectPrimary();
            while (fParser.TokVal == TokenKind.Intersect)
            {
                IntersectQueryTerm inter = new IntersectQueryTerm(result.Position);
                inter.Left = result;
                fParser.Next();
                // ALL and CORRESPONDING are both optional, and they must come in that order before
                // the right operand.
                if (fParser.TokVal == TokenKind.All)
                {
                    inter.All = true;
                    fParser.Next();
                }
                if (fParser.TokVal == TokenKind.Corresponding)
                    inter.Corresponding = ParseCorresponding();
                inter.Right = ParseSelectPrimary();
                result = inter;
            }
            return result;
        }

        /// <summary>
        /// UNION and EXCEPT share one precedence and group to the left. Each right operand is read
        /// by ParseSelectTerm, so INTERSECT binds first: A UNION B INTERSECT C gives Union(A,
        /// Intersect(B, C)), and A UNION B EXCEPT C gives Except(Union(A, B), C). New nodes take
        /// the left operand's position.
        /// </summary>
        private QueryExpression ParseSelectExpression()
        {
            QueryExpression result = ParseSelectTerm();
            for (; ; )
            {
                if (fParser.TokVal == TokenKind.Union)
                {
                    UnionSelect uni = new UnionSelect(result.Position);
                    uni.Left = result;
                    fParser.Next();
                    if (fParser.TokVal == TokenKind.All)
                    {
                        uni.All = true;
                        fParser.Next();
                    }
                    if (fParser.TokVal == TokenKind.Corresponding)
                        uni.Corresponding = ParseCorresponding();
                    uni.Right = ParseSelectTerm();
                    result = uni;
                }
                else if (fParser.TokVal == TokenKind.Except)
                {
                    ExceptSelect exc = new ExceptSelect(result.Position);
                    exc.Left = result;
                    fParser.Next();
                    if (fParser.TokVal == TokenKind.All)
                    {
                        exc.All = true;
                        fParser.Next();
                    }
                    if (fParser.TokVal == TokenKind.Corresponding)
                        exc.Corresponding = ParseCorresponding();
                    exc.Right = ParseSelectTerm();
                    result = exc;
                }
                else
                {
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Adds the optional ORDER BY on top of a full query expression. The OrderByQuery wraps the
        /// whole expression, so in A UNION B ORDER BY 1 the sort applies to the union. Without
        /// ORDER the expression is returned unwrapped.
        /// </summary>
        private QueryExpression ParseSelect()
        {
            QueryExpression result = ParseSelectExpression();
            if (fParser.TokVal != TokenKind.Order)
                return result;
            fParser.Next();
            ExpectToken(TokenKind.By);
            fParser.Next();

            OrderByQuery orderBy = new OrderByQuery(result.Position);
            orderBy.Query = result;
            result = orderBy;
            for (; ; )
            {
                SortSpecification spec = new SortSpecification(fParser);
                orderBy.Items.Add(spec);
                // A Number token is stored as KeyInt. If Int32.Parse fails, for example on
                // 3000000000, which exceeds Int32, it becomes a parser error at this token. Any
                // other token is read as a column name.
                if (fParser.TokVal == TokenKind.Number)
                {
                    try
                    {
                        spec.KeyInt = Int32.Parse(fParser.TokString);
                    }
                    catch (Exception)
                    {
                        Error("Invalid integer: {0}", fParser.TokString);
                    }
                    fParser.Next();
                }
                else
                {
                    spec.KeyColumn = ParseColumnName();
                }
                // Without ASC or DESC, Order keeps the value SortSpecification starts with.
                if (fParser.TokVal == TokenKind.Ascending)
                {
                    spec.Order = OrderSpecification.Asc;
                    fParser.Next();
                }
                else if (fParser.TokVal == TokenKind.Descending)
                {
                    spec.Order = OrderSpecification.Desc;
                    fParser.Next();
                }
                if (fParser.TokVal != TokenKind.Comma)
                    break;
                fParser.Next();
            }
            return result;
        }
        #endregion

        #region Insert, Update and Delete statements parser

        /// <summary>
        /// INSERT INTO table [(col, ...)], followed by VALUES rows or one SELECT block. A column
        /// list, when present, must be closed by ), and ExpectEOF makes sure nothing follows.
        /// </summary>
        private InsertQuery ParseInsert()
        {
            InsertQuery result = new InsertQuery(fParser);
            fParser.Next();
            ExpectToken(TokenKind.Into);
            fParser.Next();
            result.TableName = ParseTableName();
            if (fParser.TokVal == TokenKind.LeftParenthesis)
            {
                fParser.Next();
                for (; ; )
                {
                    result.Columns.Add(ParseColumnName());
                    if (fParser.TokVal != TokenKind.Comma)
                    {
                        ExpectToken(TokenKind.RightParenthesis);
                        fParser.Next();
                        break;
                    }
                    fParser.Next();
                }
            }
            // ParseSimpleTable is called directly, so the source cannot be a UNION or be wrapped
            // in parentheses.
            result.Value = ParseSimpleTable();
            ExpectEOF();
            return result;
        }

        /// <summary>
        /// UPDATE table SET col = expr [, ...] [WHERE cond]. Each SetClause is added to the list
        /// before its parts are parsed, keeping source order, and values are full expressions that
        /// may include AND and OR.
        /// </summary>
        private UpdateQuery ParseUpdate()
        {
            UpdateQuery result = new UpdateQuery(fParser);
            fParser.Next();
            result.TableName = ParseTableName();
            ExpectToken(TokenKind.Set);
            fParser.Next();
            for (; ; )
            {
                SetClause set = new SetClause(fParser); 
                result.SetClause.Add(set); 
                set.Field = ParseColumnName();
                ExpectToken(TokenKind.Equals);
                fParser.Next();
                set.Value = ParseExpression();
                if (fParser.TokVal != TokenKind.Comma)
                    break;
                fParser.Next();
            }
            if (fParser.TokVal == TokenKind.Where)
                result.Condition = ParseWhere();
            ExpectEOF();
            return result;
        }

        /// <summary>
        /// DELETE FROM table [WHERE cond]; without WHERE, Condition stays unset.
        /// </summary>
        private DeleteQuery ParseDelete()
        {
            DeleteQuery result = new DeleteQuery(fParser);
            fParser.Next();
            ExpectToken(TokenKind.From);
            fParser.Next();
            result.TableName = ParseTableName();
            if (fParser.TokVal == TokenKind.Where)
                result.Condition = ParseWhere();
            ExpectEOF();
            return result;
        }

        /// <summary>
        /// Any statement that does not start with INSERT, UPDATE or DELETE arrives here.
        /// ParseSelect allows set operations and ORDER BY, and ExpectEOF rejects anything left
        /// over.
        /// </summary>
        private SelectQuery ParseSelectRoot()
        {
            SelectQuery result = new SelectQuery(fParser);
            result.Select = ParseSelect();
            ExpectEOF();
            return result;
        }
        #endregion


        /// <summary>
        /// fParser stays null here; only the string constructor creates the tokenizer.
        /// </summary>
        public SQLParser()
        {
            fUnquotedIdentifierInUppercase = false;
        }
        public SQLParser(string sql)
            : this()
        {
            // Parse reads TokVal before any call to Next, so the tokenizer is expected to stand on
            // the first token once it is built.
            fParser = new Tokenizer(sql, true);
        }

        /// <summary>
        /// Dispatches on the first token. The tokenizer is dropped only after a successful parse,
        /// so a second call throws "Already parsed". If parsing throws, fParser keeps its position
        /// and Query stays null.
        /// </summary>
        public void Parse()
        {
            // A null tokenizer raises this both after a completed parse and on an instance built
            // with the parameterless constructor.
            if (fParser == null)
                throw new SQLParserException(0, 0, "Already parsed");
            switch (fParser.TokVal)
            {
                case TokenKind.Insert:
                    fQuery = ParseInsert();
                    break;
                case TokenKind.Update:
                    fQuery = ParseUpdate();
                    break;
                case TokenKind.Delete:
                    fQuery = ParseDelete();
                    break;
                default:
                    fQuery = ParseSelectRoot();
                    break;
            }
            fParser = null;
        }

        /// <summary>
        /// Builds a parser with default settings, so unquoted identifiers keep their case. To fold
        /// them, set UnquotedIdentifierInUppercase on an instance before calling Parse.
        /// </summary>
        public static Query Parse(string sql)
        {
            SQLParser parser = new SQLParser(sql);
            parser.Parse();
            return parser.Query;
        }

        /// <summary>
        /// Must be set before Parse to take effect, since it is read only while identifiers are
        /// being parsed.
        /// </summary>
        public Boolean UnquotedIdentifierInUppercase { get { return fUnquotedIdentifierInUppercase; } set { fUnquotedIdentifierInUppercase = value; } }

        public Query Query { get { return fQuery; } }
        /// <summary>
        /// Reads fQuery.Type directly, so it throws NullReferenceException until Parse has
        /// succeeded.
        /// </summary>
        public QueryType QueryType { get { return fQuery.Type; } }
    }
}
