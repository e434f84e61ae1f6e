/*
 * Turns the base tokenizer's identifier words into where-clause keyword tokens. A static,
 * case-insensitive table maps ten words (AND, OR, LIKE, NOT, NULL, BETWEEN, IN, IS, TRUE, FALSE)
 * to Token values made by casting the integers 27 to 36. The base scanner calls GetTokenForKeyword
 * for every word it reads, so these tokens replace Identifier in CurrentToken, and WhereParser
 * tests for them by these constants.
 */
using System;
using System.Collections.Generic;

using BranoMex.DataAbstract.Expressions;

namespace BranoMex.DataAbstract.Server
{
        internal class ExpressionParser : SqlStatementParser
        {
            private static Dictionary<String, Token> fKeywords;

            static ExpressionParser()
            {
                // OrdinalIgnoreCase lets "and", "And" and "AND" all find the same entry, so
                // keywords in the source are not case sensitive.
                fKeywords = new Dictionary<string, Token>(StringComparer.OrdinalIgnoreCase);
                fKeywords.Add("AND", AND);
                fKeywords.Add("OR", OR);
                fKeywords.Add("LIKE", LIKE);
                fKeywords.Add("NOT", NOT);
                fKeywords.Add("NULL", NULL);
                fKeywords.Add("BETWEEN", BETWEEN);
                fKeywords.Add("IN", IN);
                fKeywords.Add("IS", IS);
                fKeywords.Add("TRUE", TRUE);
                fKeywords.Add("FALSE", FALSE);
            }

            public const Token AND = (Token)27;
            public const Token OR = (Token)28;
            public const Token LIKE = (Token)29;
            public const Token NOT = (Token)30;
            public const Token NULL = (Token)31;
            public const Token BETWEEN = (Token)32;
            public const Token IN = (Token)33;
            public const Token IS = (Token)34;
            public const Token TRUE = (Token)35;
            public const Token FALSE = (Token)36;

            protected override Token GetTokenForKeyword(string keyword)
            {
                Token token;
                // A word missing from the table, such as a column name, stays a plain Identifier.
                if (!fKeywords.TryGetValue(keyword, out token))
                    token = Token.Identifier;
                return token;
            }
        }
}
