/*
 * Recursive-descent parser that turns where-clause text into a WhereExpression tree. Each Parse*
 * method starts at the scanner's current token and leaves the scanner on the first token it did
 * not use. Binding goes from loosest to tightest: OR, then AND, then a NOT prefix with the
 * IS/LIKE/BETWEEN/IN predicates, then comparisons, then + and -, then * and /, then a unary sign,
 * then values. Errors are thrown as DAException. The static Parse builds a new instance for each
 * input, and the instance Parse also checks that all of the input was used.
 */
using System;
using System.Xml.Serialization;

using BranoMex.DataAbstract.Expressions;

namespace BranoMex.DataAbstract.Server
{
    public class WhereParser
    {
        /// <summary>
        /// SetSource already reads the first token, so parsing can begin right away.
        /// </summary>
        private WhereParser(string source)
        {
            fParser = new ExpressionParser();
            fParser.SetSource(source);
        }

        /// <summary>
        /// Checks the current token but does not move past it. The caller calls Next afterwards.
        /// Keyword tokens get the lower-case word in the message. Any other token uses its enum
        /// text.
        /// </summary>
        private void ExpectToken(Token token)
        {
            if (token != fParser.CurrentToken)
            {
                String msg;
                switch (token)
                {
                    case ExpressionParser.AND:
                        msg = "and"; break;
                    case ExpressionParser.BETWEEN:
                        msg = "between"; break;
                    case ExpressionParser.IN:
                        msg = "in"; break;
                    case ExpressionParser.IS:
                        msg = "is"; break;
                    case ExpressionParser.LIKE:
                        msg = "like"; break;
                    case ExpressionParser.NOT:
                        msg = "not"; break;
                    case ExpressionParser.NULL:
                        msg = "null"; break;
                    case ExpressionParser.OR:
                        msg = "or"; break; 
                    default: 
                        msg = token.ToString(); break;
                }
                throw new DAException(msg + " expected");
            }
        }

        /// <summary>
        /// AND binds tighter than OR, and both are left-associative. For example, "a OR b AND c"
        /// gives Or(a, And(b, c)), and "a AND b OR c" gives Or(And(a, b), c).
        /// </summary>
        private WhereExpression ParseExpression()
        {
            WhereExpression expr = this.ParseNotExpression();
            while (this.fParser.CurrentToken == ExpressionParser.AND)
            {
                fParser.Next();
                expr = new BinaryExpression(expr, ParseNotExpression(), BinaryOperator.And);
            }
            while (this.fParser.CurrentToken == ExpressionParser.OR)
            {
                fParser.Next();
                WhereExpression rightExpr = this.ParseNotExpression();
                // ANDs that follow an OR are grouped into the right-hand side before the Or node
                // is built.
                while (this.fParser.CurrentToken == ExpressionParser.AND)
                {
                    fParser.Next();
                    rightExpr = new BinaryExpression(rightExpr, ParseNotExpression(), BinaryOperator.And);
                }
                expr = new BinaryExpression(expr, rightExpr, BinaryOperator.Or);
            }
            return expr;
        }

        private WhereExpression ParseNotExpression() {
            bool notOp = false;
            // Repeated leading NOTs cancel in pairs. "NOT NOT x" leaves notOp false.
            while (this.fParser.CurrentToken == ExpressionParser.NOT)
            {
                fParser.Next();
                notOp = !notOp;
            }
            WhereExpression expr = this.ParseCompareExpression();

            bool leave = false;
            // The loop runs while a postfix predicate follows, so "a LIKE b IS NULL" chains from
            // left to right onto expr.
            while (
            (this.fParser.CurrentToken == ExpressionParser.IS)
            ||(this.fParser.CurrentToken == ExpressionParser.LIKE)
            ||(this.fParser.CurrentToken == ExpressionParser.NOT) 
            ||(this.fParser.CurrentToken == ExpressionParser.BETWEEN) 
            ||(this.fParser.CurrentToken == ExpressionParser.IN)
            )
            {
                Token token;
                BinaryOperator bop = BinaryOperator.And;
                int operationType = 0;
                token = this.fParser.CurrentToken;
                switch (token)
                {
                    // A NOT here counts only when BETWEEN or IN follows it. In any other case the
                    // scanner moves back to the NOT and the loop stops, and the NOT is left for an
                    // outer level to handle.
                    case ExpressionParser.NOT:
                    {
                        int pos = this.fParser.CurrentTokenPosition;
                        fParser.Next();
                        token = this.fParser.CurrentToken;
                        switch (token)
                        {
                            case ExpressionParser.BETWEEN:
                                operationType = 1;
                                break;
                            case ExpressionParser.IN:
                                operationType = 2;
                                bop = BinaryOperator.In;
                                break;
                            default:
                                this.fParser.CurrentTokenPosition = pos;
                                leave = true;
                                break;
                        }
                        if (leave)
                            break;
                        fParser.Next();
                    } break;
                    case ExpressionParser.LIKE:
                    {
                        bop = BinaryOperator.Like;
                        fParser.Next();
                    } break;
                    case ExpressionParser.BETWEEN:
                    {
                        operationType = 3;
                        fParser.Next();
                    } break;
                    case ExpressionParser.IN:
                    {
                        bop = BinaryOperator.In;
                        fParser.Next();
                    } break;
                    // IS must be followed by NULL, or by NOT NULL. Anything else throws through
                    // ExpectToken.
                    case ExpressionParser.IS:
                    {
                        fParser.Next();
                        if (this.fParser.CurrentToken == ExpressionParser.NOT)
                        {
                            fParser.Next();
                            this.ExpectToken(ExpressionParser.NULL);
                            fParser.Next();
                            operationType = 4;
                        }
                        else
                        {
                            this.ExpectToken(ExpressionParser.NULL);
                            fParser.Next();
                            operationType = 5;
                        }
                    } break;
                    default :
                        leave = true;
                        break;
                }
                if (leave)
                    break;
                // operationType codes: 1 is NOT BETWEEN, 2 is NOT IN, 3 is BETWEEN, 4 is IS NOT
                // NULL, 5 is IS NULL, and 0 is LIKE or IN through bop.
                switch (operationType)
                {
                    case 3:
                    case 1:
                    {
                        // The bounds are parsed at comparison level, and the AND between them is
                        // used up here, so it is never read as a logical AND. For example, "x
                        // BETWEEN 1 AND 5 AND y" gives And(Between(x, 1, 5), y).
                        WhereExpression leftExpr = this.ParseCompareExpression();
                        this.ExpectToken( ExpressionParser.AND );
                        fParser.Next();
                        expr = new BetweenExpression(expr,leftExpr,this.ParseCompareExpression());
                        if (operationType == 1)
                            expr = new UnaryExpression(expr,UnaryOperator.Not);
                    } break;
                    case 2:
                    {
                        // NOT IN becomes Not(In(expr, list)).
                        expr = new UnaryExpression(new BinaryExpression(expr,this.ParseCompareExpression(),bop),UnaryOperator.Not);
                    } break;
                    case 5:
                    {
                        // IS NULL and IS NOT NULL become comparisons with a null constant.
                        expr = new BinaryExpression(expr, new ConstantExpression(null), BinaryOperator.Equal);
                    } break;
                    case 4:
                    {
                        expr = new BinaryExpression(expr, new ConstantExpression(null), BinaryOperator.NotEqual);
                    } break;
                    default:
                    {
                        expr = new BinaryExpression(expr,this.ParseCompareExpression(),bop);
                    } break;
                }
            }
            // A leading NOT wraps the whole predicate, so "NOT a LIKE b" gives Not(Like(a, b)).
            if (notOp)
                expr = new UnaryExpression(expr, UnaryOperator.Not);
            return expr;
        }

        /// <summary>
        /// Comparisons are left-associative, so "a &lt; b &lt; c" gives Less(Less(a, b), c).
        /// </summary>
        private WhereExpression ParseCompareExpression()
        {
            WhereExpression expr = this.ParseAdditionExpression();
            while (
                (this.fParser.CurrentToken == Token.Equal)
                ||(this.fParser.CurrentToken == Token.NotEqual)
                ||(this.fParser.CurrentToken == Token.Less)
                ||(this.fParser.CurrentToken == Token.LessOrEqual)
                ||(this.fParser.CurrentToken == Token.Greater)
                ||(this.fParser.CurrentToken == Token.GreaterOrEqual)
            )
            {
                // Addition is only a placeholder operator. The switch below always replaces it,
                // because the loop runs only for the six comparison tokens.
                BinaryExpression binary = new BinaryExpression(expr, null, BinaryOperator.Addition);
                expr = binary;
                switch(this.fParser.CurrentToken)
                {
                    case Token.Equal :
                    {
                        binary.Operator = BinaryOperator.Equal;
                    } break;
                    case Token.NotEqual :
                    {
                        binary.Operator = BinaryOperator.NotEqual;
                    } break;
                    case Token.Less :
                    {
                        binary.Operator = BinaryOperator.Less;
                    } break;
                    case Token.LessOrEqual :
                    {
                        binary.Operator = BinaryOperator.LessOrEqual;
                    } break;
                    case Token.Greater :
                    {
                        binary.Operator = BinaryOperator.Greater;
                    } break;
                    case Token.GreaterOrEqual :
                    {
                        binary.Operator = BinaryOperator.GreaterOrEqual;
                    } break;
                }
                fParser.Next();
                binary.Right = this.ParseAdditionExpression();
            }
            return expr;
        }

        /// <summary>
        /// Left-associative + and -, so "a - b + c" gives Add(Sub(a, b), c).
        /// </summary>
        private WhereExpression ParseAdditionExpression()
        {
            WhereExpression expr = this.ParseMultiplyExpression();
            while(
                (this.fParser.CurrentToken == Token.Plus)
                ||(this.fParser.CurrentToken == Token.Minus)
            )
            {
                BinaryExpression binary = new BinaryExpression(expr, null, BinaryOperator.Addition);
                expr = binary;

                switch (this.fParser.CurrentToken)
                {
                    case Token.Plus :
                    {
                        binary.Operator = BinaryOperator.Addition;
                    } break;
                    case Token.Minus :
                    {
                        binary.Operator = BinaryOperator.Subtraction;
                    } break;
                }

                fParser.Next();
                binary.Right = ParseMultiplyExpression();
            }

            return expr;
        }

        /// <summary>
        /// Left-associative * and /, built in the same way as the addition level.
        /// </summary>
        private WhereExpression ParseMultiplyExpression()
        {
            WhereExpression expr = this.ParseUnaryExpression();
            while(
                (this.fParser.CurrentToken == Token.Multiply)
                ||(this.fParser.CurrentToken == Token.Divide)
            )
            {
                BinaryExpression binary = new BinaryExpression(expr, null, BinaryOperator.Addition);
								expr = binary;
								
								switch (this.fParser.CurrentToken)
								{
										case Token.Multiply :
										{
												binary.Operator = BinaryOperator.Multiply;
										} break;
										case Token.Divide :
										{
												binary.Operator = BinaryOperator.Divide;
										} break;
								}
								fParser.Next();
                binary.Right = ParseUnaryExpression();
            }

            return expr;
        }

        /// <summary>
        /// Takes only one sign. '+' is dropped, and '-' wraps the value in a Minus node. In "--a"
        /// the second sign reaches ParseValueExpression and throws.
        /// </summary>
        private WhereExpression ParseUnaryExpression()
        {
            switch (this.fParser.CurrentToken)
            {
                case Token.Plus :
                {
                    fParser.Next();
                    return this.ParseValueExpression();
                }
                case Token.Minus :
                {
                    fParser.Next();
                    return new UnaryExpression(this.ParseValueExpression(), UnaryOperator.Minus);
                }
                default :
                    return this.ParseValueExpression();
            }
        }

        private WhereExpression ParseValueExpression()
        {
            WhereExpression expr;
            switch (this.fParser.CurrentToken)
            {
                // A collection parameter must be followed by an identifier, and that identifier
                // becomes the parameter name with an Unknown type.
                case Token.CollectionParameter:
                {
                    fParser.Next();
                    ExpectToken(Token.Identifier);
                    expr = new ParameterExpression(fParser.OriginalToken, BranoMex.DataAbstract.Schema.DataType.Unknown, 0);
                    fParser.Next();
                    return expr;
                }
                case Token.OpenRound:
                {
                    fParser.Next();
                    expr = this.ParseExpression();
                    this.ExpectToken(Token.CloseRound);
                    fParser.Next();
                    return expr;
                }
                // A list literal may be empty. Otherwise it holds comma-separated full expressions
                // and must end with CloseBlock.
                case Token.OpenBlock:
                {
                    fParser.Next();
                    expr = new ListExpression();
                    if (fParser.CurrentToken != Token.CloseBlock)
                    {
                        while(true)
                        {
                            (expr as ListExpression).Add(this.ParseExpression());
                            if (fParser.CurrentToken == Token.Comma)
                                fParser.Next();
                            else
                            {
                                ExpectToken(Token.CloseBlock);
                                break;
                            }
                        }
                    }
                    fParser.Next();
                    return expr;
                }
                case Token.Integer:
                {
                    // An integer outside the Int64 range makes Int64.Parse throw
                    // OverflowException.
                    expr = new ConstantExpression(System.Int64.Parse(fParser.OriginalToken));
                    fParser.Next();
                    return expr;
                }
                case Token.Float:
                {
                    // The invariant format makes '.' the decimal separator whatever the current
                    // culture is.
                    expr = new ConstantExpression(System.Double.Parse(fParser.OriginalToken, System.Globalization.NumberFormatInfo.InvariantInfo));
                    fParser.Next();
                    return expr;
                }
                case Token.String:
                {
                    // Removes the surrounding quotes and turns each doubled quote back into one.
                    // For example, 'it''s' becomes it's.
                    String s = fParser.OriginalToken.Substring(1, fParser.OriginalToken.Length - 2);
                    s = s.Replace("''", "'");
                    expr = new ConstantExpression(s);
                    fParser.Next();
                    return expr;
                }
                case ExpressionParser.NULL:
                {
                    fParser.Next();
                    return new ConstantExpression(null);
                }
                case ExpressionParser.TRUE:
                {
                    fParser.Next();
                    return new ConstantExpression(true);
                }
                case ExpressionParser.FALSE:
                {
                    fParser.Next();
                    return new ConstantExpression(false);
                }
                // An identifier followed by '(' is a macro call whose arguments are full
                // expressions. Without '(' it is a field reference, and the token after it is left
                // in place.
                case Token.Identifier:
                {
                    String name = fParser.OriginalToken;
                    fParser.Next();
                    if (fParser.CurrentToken != Token.OpenRound)
                        return new FieldExpression(name);
                    
                    fParser.Next();
                    MacroExpression innerCall = new MacroExpression(name);
                    if (fParser.CurrentToken != Token.CloseRound)
                    {
                        while (true)
                        {
                            innerCall.Add(this.ParseExpression());
                            if (fParser.CurrentToken == Token.Comma)
                                fParser.Next();
                            else
                            {
                                ExpectToken(Token.CloseRound);
                                break;
                            }
                        }
                    }
                    fParser.Next();

                    return innerCall;
                }
            }
            // Tokens that cannot start a value end up here. For punctuation and EOF,
            // CurrentTokenName is empty, so the message names no token.
            throw new DAException("Unknown token: " + fParser.CurrentTokenName);
        }

        /// <summary>
        /// Null or empty text returns null and not an expression. Text that is only whitespace
        /// reaches EOF at once and throws "Unknown token".
        /// </summary>
        public static WhereExpression Parse(string aData)
		{
		    if (string.IsNullOrEmpty(aData))
		        return null;
		    var lParser = new WhereParser(aData);
		    return lParser.Parse();
		}

        public WhereExpression Parse()
        {
            WhereExpression lResult = this.ParseExpression();
            // Rejects text left after a complete expression, such as "a b".
            if (this.fParser.CurrentToken != Token.EOF)
                throw new DAException("EOF expected, but : " + this.fParser.CurrentToken + " found");
            return lResult;
        }


        private ExpressionParser fParser;
    }
}
