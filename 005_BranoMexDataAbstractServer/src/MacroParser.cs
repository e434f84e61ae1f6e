/*
 * Expands macros written in braces inside SQL text. Eval copies the source, leaving braces inside
 * delimiter-quoted literals untouched, and hands each braced body to EvalToken. EvalToken
 * tokenizes that body with the shared SqlStatementParser and evaluates it as operands joined by +,
 * - or a period. Identifiers resolve first to registered macros, then to variables, then to the
 * optional CustomMacroHandler, and macro arguments are evaluated recursively before the callback
 * runs. Names are compared in uppercase, and every parser error is turned into a
 * SqlParserException that carries the row and column.
 */
namespace BranoMex.DataAbstract.Server
{
    using System;
    using System.Collections.Generic;
    using System.Text;

    /// <summary>
    /// Receives the token as read and the original token text, and appends its expansion to res,
    /// which already holds the text built so far. Returning false marks the name as not recognised.
    /// </summary>
    public delegate bool CustomMacroCallback(string tokenName, string originalToken, ref string res);

    public class MacroParser
    {
        /// <summary>
        /// The parser's current token is the cursor shared by Evaluate, ExecuteMacro and
        /// TryEvalIdentifier. EvalToken points it at new text on each call.
        /// </summary>
        private readonly SqlStatementParser _parser;

        /// <summary>
        /// Keyed by uppercase name, as MacroProcedure stores it. Registering the same name again
        /// replaces the earlier macro.
        /// </summary>
        private readonly IDictionary<string, MacroProcedure> _macros;

        /// <summary>
        /// Keyed by uppercase name, which matches the lookups in FindVariable and
        /// TryEvalIdentifier.
        /// </summary>
        private readonly IDictionary<string, MacroVariable> _variables;

        /// <summary>
        /// A shared zero-length argument array for macros called without parentheses.
        /// </summary>
        private static string[] EmptyStringArray = new string[0];

        private CustomMacroCallback _CustomMacroHandler;

        public MacroParser()
        {
            this._macros = new Dictionary<string, MacroProcedure>();
            this._variables = new Dictionary<string, MacroVariable>(16);
            this._parser = new SqlStatementParser();
            this._parser.ParserErrorCallback = this.ParserErrorCallback;
        }

        public CustomMacroCallback CustomMacroHandler
        {
            get
            {
                return this._CustomMacroHandler;
            }

            set
            {
                this._CustomMacroHandler = value;
            }
        }

        #region Error handling

        /// <summary>
        /// The parser calls this on malformed input. It maps the kind to a message and throws, so a
        /// bad macro body aborts the whole Eval call.
        /// </summary>
        private void ParserErrorCallback(ParserErrorKind errorKind)
        {
            var message = new Func<string>(
                () =>
                {
                    switch (errorKind)
                    {
                        case ParserErrorKind.CommentError:
                            return "Comment Error";
                        case ParserErrorKind.StringError:
                        case ParserErrorKind.UnclosedString:
                            return "String Error";
                        default:
                            return "Syntax Error";
                    }
                })();

            throw new SqlParserException(this._parser.Row, this._parser.Column, message);
        }

        #endregion

        #region Variables / macros

        public MacroVariable AddVariable(string name)
        {
            // Adding an existing name replaces the old variable with a new one whose Value is null
            // until the caller sets it. A null Value expands to nothing.
            MacroVariable variable = new MacroVariable(name);
            this._variables[variable.Name] = variable;
            return variable;
        }

        public MacroVariable FindVariable(string name)
        {
            MacroVariable variable;
            // Returns null when no variable of that name exists, in any letter case.
            this._variables.TryGetValue(name.ToUpperInvariant(), out variable);
            return variable;
        }

        public void ClearVariables()
        {
            this._variables.Clear();
        }

        public void RegisterMacro(string name, Func<string[], string> callback,  int paramCount)
        {
            // paramCount is a minimum: CheckParameters rejects fewer arguments but passes any
            // extra ones on to the callback.
            MacroProcedure macro = new MacroProcedure(name, callback, paramCount);
            this._macros[macro.Name] = macro;
        }

        public void ClearMacros()
        {
            this._macros.Clear();
        }

        #endregion

        #region Evaluation

        private static string EscapeSqlString(string source)
        {
            // Wraps the text in single quotes and backslash-escapes CR, LF, tab, backslash and
            // both quote characters, e.g. it's becomes 'it\'s'. The doubled capacity is only a
            // starting size.
            var buffer = new StringBuilder(source.Length*2);

            buffer.Append('\'');
            for (var i = 0; i < source.Length; i++)
            {
                var c = source[i];
                switch (c)
                {
                    case '\r':
                        // \r
                        buffer.Append('\\');
                        buffer.Append('r');
                        break;
                    case '\n':
                        // \n
                        buffer.Append('\\');
                        buffer.Append('n');
                        break;
                    case '\t':
                        // \t
                        buffer.Append('\\');
                        buffer.Append('t');
                        break;
                    case '\\':
                        // \
                        buffer.Append('\\');
                        buffer.Append('\\');
                        break;
                    case '\'':
                        // '
                        buffer.Append('\\');
                        buffer.Append('\'');
                        break;
                    case '"':
                        // "
                        buffer.Append('\\');
                        buffer.Append('\"');
                        break;
                    default:
                        buffer.Append(c); // normal character
                        break;
                }
            }
            buffer.Append('\'');

            return buffer.ToString();
        }

        private static string UnescapeSqlString(string source)
        {
            // Drops the surrounding quotes and collapses doubled quotes, e.g. 'a''b' becomes a'b.
            // The input needs at least two characters.
            return source.Substring(1, source.Length - 2).Replace("''", "'");
        }

        private void CheckParameters(MacroProcedure macro, int paramCount)
        {
            // Only too few arguments fail: with two required and one given, the message reads 1
            // given, 2 expected.
            if (paramCount < macro.ParamCount)
            {
                throw new SqlParserException(this._parser.Row, this._parser.Column, "Invalid number of arguments. {0} given, {1} expected.", paramCount, macro.ParamCount);
            }
        }

        private string ExecuteMacro(MacroProcedure macro)
        {
            // The name position is kept so that a call without parentheses can rewind to it.
            var namePosition = this._parser.CurrentTokenPosition;
            this._parser.Next();

            // A macro with no parenthesis is called with an empty argument list; the parser goes
            // back to the macro name, which the caller then moves past.
            if (this._parser.CurrentToken != Token.OpenRound)
            {
                this._parser.CurrentTokenPosition = namePosition;
                this.CheckParameters(macro, 0);
                return macro.Callback(EmptyStringArray);
            }

            this._parser.Next();

            // Each argument is a full expression, so nested macro calls in the arguments are
            // expanded before this callback runs.
            var paramList = new List<string>(8);

            // Empty parentheses leave the loop at once and give zero arguments.
            while (this._parser.CurrentToken != Token.CloseRound)
            {
                var expr = this.Evaluate();
                paramList.Add(expr);

                if (this._parser.CurrentToken == Token.CloseRound)
                {
                    break;
                }

                // After an argument, only a comma or the closing parenthesis may follow; any other
                // token ends the call with an error.
                if (this._parser.CurrentToken != Token.Comma)
                {
                    throw new SqlParserException(this._parser.Row, this._parser.Column, "Closing parenthesis expected");
                }

                this._parser.Next();
            }

            // The closing parenthesis stays the current token; the caller moves past it.
            this.CheckParameters(macro, paramList.Count);

            return macro.Callback(paramList.ToArray());
        }

        private bool TryEvalIdentifier(ref string identifier)
        {
            var identifierToken = this._parser.CurrentTokenName;
            // Uppercasing the token makes lookups ignore case, since macro and variable names are
            // stored in uppercase.
            var name = identifierToken.ToUpperInvariant();

            MacroProcedure macro;
            if (this._macros.TryGetValue(name, out macro))
            {
                // Like every branch here, ExecuteMacro leaves the last token of the call current,
                // and the caller moves past it.
                identifier += this.ExecuteMacro(macro);
                return true;
            }

            MacroVariable variable;
            if (this._variables.TryGetValue(name, out variable))
            {
                identifier += variable.Value;
                return true;
            }

            // The handler gets the token as read rather than uppercased, together with the
            // original token text.
            return this._CustomMacroHandler != null 
                   && this._CustomMacroHandler(this._parser.CurrentTokenName, this._parser.OriginalToken, ref identifier);
        }

        /// <summary>
        /// Reads one operand, then looks at the operator after it. + and - append a spaced sign and
        /// loop, and a period appends the identifier that follows. Any other token ends the
        /// expression and stays current for the caller. For example, :p + 'x' yields :p + 'x'.
        /// </summary>
        private string Evaluate()
        {
            var result = "";

            while (true)
            {
                // The literal stays empty for tokens not listed below, and the operator check runs
                // on that same token.
                var literal = "";
                switch (this._parser.CurrentToken)
                {
                    // A colon and the name after it are copied as one parameter reference, e.g. :
                    // followed by id gives :id.
                    case Token.Colon:
                        literal = ":";
                        this._parser.Next();
                        literal += this._parser.CurrentTokenName;
                        this._parser.Next();
                        break;
                    case Token.Identifier:
                        // A name that no macro, variable or handler resolves stops evaluation with
                        // an error.
                        if (!this.TryEvalIdentifier(ref literal))
                        {
                            throw new SqlParserException(this._parser.Row, this._parser.Column, "Unknown identifier");
                        }

                        this._parser.Next();
                        break;
                    // Integer tokens are copied verbatim.
                    case Token.Int32:
                    case Token.Int64:
                        literal = this._parser.CurrentTokenName;
                        this._parser.Next();
                        break;
                    case Token.String:
                        // Adjacent string tokens merge into one literal, e.g. 'ab' 'cd' becomes
                        // 'abcd'. The result is re-escaped with backslashes, so 'it''s' comes out
                        // as 'it\'s'.
                        while (this._parser.CurrentToken == Token.String)
                        {
                            literal += UnescapeSqlString(this._parser.CurrentTokenName);
                            this._parser.Next();
                        }

                        literal = EscapeSqlString(literal);
                        break;
                }

                result += literal;

                switch (this._parser.CurrentToken)
                {
                    case Token.Minus:
                        result += " - ";
                        break;
                    case Token.Plus:
                        result += " + ";
                        break;
                    case Token.Period:
                        // The identifier after the period is appended straight onto the result,
                        // and the Next below then moves past it.
                        this._parser.Next();
                        result += ".";
                        this.TryEvalIdentifier(ref result);
                        break;
                    default:
                        // not an expression
                        return result;
                }

                this._parser.Next();
            }
        }

        /// <summary>
        /// Evaluates a single brace body without the braces. It stops at the first token that is
        /// not part of an expression and ignores the rest.
        /// </summary>
        public string EvalToken(string source)
        {
            this._parser.SetSource(source);
            return this.Evaluate();
        }

        public string Eval(string source, char delimiter = '\'' )
        {
            // Null or empty input gives an empty string.
            if (string.IsNullOrEmpty(source))
            {
                return "";
            }
            var buffer = new StringBuilder(source.Length*2);

            // True while inside a literal opened by the delimiter. Braces there are copied as
            // text, e.g. '{x}' stays as written.
            var bInLiteral = false;

            var i = 0;
            while (i < source.Length)
            {
                if (source[i] == delimiter)
                {
                    // The delimiter itself is copied like any other character; only the flag
                    // flips.
                    bInLiteral = !bInLiteral;
                }

                if (source[i] != '{' || bInLiteral)
                {
                    buffer.Append(source[i]);
                    i++;
                }
                else
                {
                    var start = i;
                    i++;
                    // Scans to the next }, flipping the literal flag on each delimiter met on the
                    // way so the state stays in step for the text after the brace.
                    for (; i < source.Length; i++)
                    {
                        var c = source[i];
                        if (c == delimiter)
                        {
                            bInLiteral = !bInLiteral;
                        }
                        else if (c == '}')
                        {
                            break;
                        }
                    }

                    // A closing brace was found, so the text between the braces is evaluated and
                    // its result replaces the whole braced part.
                    if (i < source.Length)
                    {
                        var token = source.Substring(start + 1, i - start - 1);
                        var result = this.EvalToken(token);
                        buffer.Append(result);
                    }
                    else
                    {
                        // With no closing brace, the rest of the source from { on is copied
                        // unchanged and the loop ends.
                        buffer.Append(source.Substring(start, i - start));
                    }

                    // Steps past the closing brace.
                    i++;
                }
            }
            return buffer.ToString();
        }

        #endregion
    }
}
