/*
 * Turns a WhereExpression tree into SQL text for a WHERE clause by visiting each node and
 * appending its fragment to a shared StringBuilder. Constants other than booleans and nulls become
 * generated named parameters, whose names are stored on the expressions for later binding.
 * Date/time and string functions are rendered through the macro processor of the connection's
 * database profile. When a node's SQL must be passed as a macro argument, it is rendered into a
 * fresh buffer that is pushed and popped on a stack, so the outer text resumes intact. One
 * instance keeps its text across calls and numbers its parameters with a single counter.
 */
namespace BranoMex.DataAbstract.Schema
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text;
    using Server;
    using BranoMex.DataAbstract;
    using BranoMex.DataAbstract.Utils;
    using Expressions;

    public class WhereSQLGenerator : WhereVisitor
    {
        #region Static fields

        /// <summary>
        /// The catch-all branch of VisitBinary indexes this array by the integer value of
        /// BinaryOperator, so its order must match that enum's declaration order; for example, an
        /// operator whose integer value is 3 is written as "&lt;".
        /// </summary>
        private static readonly string[] BINARY_OPERATOR = new[]
                                                               {
                                                                   "AND", "OR", "?", "<", "<=", ">", ">=", "<>", "=",
                                                                   "LIKE", "IN", "+", "-", "*", "/"
                                                               };

        #endregion

        #region Private fields

        /// <summary>
        /// Current output target; StashBuffer replaces it while a nested fragment is generated, and
        /// RestoreBuffer puts it back.
        /// </summary>
        private StringBuilder _buffer;
        /// <summary>
        /// Holds the outer buffers while nested fragments are rendered; the most recent one is
        /// restored first.
        /// </summary>
        private readonly Stack<StringBuilder> _bufferStash;
        private readonly IAbstractConnection _connection;

        #endregion

        #region Private fields

        /// <summary>
        /// Last number handed out by GenerateParameterName; it starts at 0, so the first name ends
        /// in 1.
        /// </summary>
        private int _currentId;
        private SqlMacroProcessor _macroProcessor;

        #endregion

        #region Protected properties

        /// <summary>
        /// Fetched from the connection's database profile on first use and then cached; this needs
        /// a generator built with a connection, because the parameterless constructor leaves the
        /// connection null.
        /// </summary>
        protected SqlMacroProcessor MacroProcessor
        {
            get
            {
                if (_macroProcessor == null)
                    _macroProcessor = _connection.DatabaseProfile.MacroProcessor;

                return _macroProcessor;
            }
        }

        #endregion

        /// <summary>
        /// Treats both NULL and NOT NULL as null operands, which routes "x = NOT NULL" through the
        /// IS / IS NOT branches in VisitBinary; there "x &lt;&gt; NOT NULL" becomes "x IS NULL".
        /// </summary>
        static bool IsNullExpression(WhereExpression innerExpression)
        {
            if (innerExpression is UnaryExpression unaryExpression)
            {
                return unaryExpression.Operator == UnaryOperator.Not && unaryExpression.Expression is NullExpression;
            }

            return (innerExpression is NullExpression);
        }

        /// <summary>
        /// Must be paired with RestoreBuffer, and pairs nest like parentheses, so a function call
        /// inside a date part still gets its own buffer at each level.
        /// </summary>
        private void StashBuffer()
        {
            _bufferStash.Push(_buffer);
            _buffer = new StringBuilder(200);
        }

        private void RestoreBuffer()
        {
            _buffer = _bufferStash.Pop();
        }

        /// <summary>
        /// Produces :DAPARAM_1, :DAPARAM_2 and so on for each instance; once the counter reaches
        /// int.MaxValue it goes back to 0, and the next name is :DAPARAM_1 again.
        /// </summary>
        private string GenerateParameterName()
        {
            if (_currentId == int.MaxValue)
                _currentId = 0;

            _currentId++;

            return string.Format(":DAPARAM_{0}", _currentId.ToString());
        }

        #region Protected methods

        protected override WhereExpression VisitBinary(BinaryExpression expression)
        {
            var leftNull = IsNullExpression(expression.Left);
            var rightNull = IsNullExpression(expression.Right);

            switch (expression.Operator)
            {
                // SQL has no XOR, so A xor B is expanded to (A AND NOT B) OR (NOT A AND B); each
                // operand is visited twice, and the second visit writes the parameter names its
                // constants got in the first.
                case BinaryOperator.Xor:
                    _buffer.Append("((");
                    Visit(expression.Left);
                    _buffer.Append(" AND NOT ");
                    Visit(expression.Right);
                    _buffer.Append(") OR (NOT ");
                    Visit(expression.Left);
                    _buffer.Append(" AND ");
                    Visit(expression.Right);
                    _buffer.Append("))");
                    return expression;
                // The right side is expected to be a list, which VisitList writes comma-separated;
                // for example, x in (a, b) becomes (x IN (a, b)) with constants written as
                // parameter names.
                case BinaryOperator.In:
                    _buffer.Append('(');
                    Visit(expression.Left);
                    _buffer.Append(" IN (");
                    Visit(expression.Right);
                    _buffer.Append("))");
                    return expression;
                case BinaryOperator.NotIn:
                    _buffer.Append('(');
                    Visit(expression.Left);
                    _buffer.Append(" NOT IN (");
                    Visit(expression.Right);
                    _buffer.Append("))");
                    return expression;
                default:
                    // With a null operand on the left the sides are swapped, so NULL = Price
                    // becomes (Price IS NULL), and NOT NULL = Price becomes (Price IS NOT NULL)
                    // because VisitUnary writes "NOT NULL".
                    if (leftNull && expression.Operator == BinaryOperator.Equal)
                    {
                        _buffer.Append('(');
                        Visit(expression.Right);
                        _buffer.Append(" IS ");
                        Visit(expression.Left);
                        _buffer.Append(')');
                        return expression;
                    }

                    if (leftNull && expression.Operator == BinaryOperator.NotEqual)
                    {
                        _buffer.Append('(');
                        Visit(expression.Right);
                        _buffer.Append(expression.Left is NullExpression ? " IS NOT " : " IS ");
                        // Writes only the inner NullExpression, so the NOT is not emitted a second
                        // time after IS.
                        Visit((expression.Left as UnaryExpression)?.Expression ?? expression.Left);
                        _buffer.Append(')');
                        return expression;
                    }

                    // Same handling as the left-side cases, without swapping: Price = NULL becomes
                    // (Price IS NULL).
                    if (rightNull && expression.Operator == BinaryOperator.Equal)
                    {
                        _buffer.Append('(');
                        Visit(expression.Left);
                        _buffer.Append(" IS ");
                        Visit(expression.Right);
                        _buffer.Append(')');
                        return expression;
                    }

                    if (rightNull && expression.Operator == BinaryOperator.NotEqual)
                    {
                        _buffer.Append('(');
                        Visit(expression.Left);
                        _buffer.Append(expression.Right is NullExpression ? " IS NOT " : " IS ");
                        Visit((expression.Right as UnaryExpression)?.Expression ?? expression.Right);
                        _buffer.Append(')');
                        return expression;
                    }
                    // When both sides are integer constants they are written inline as
                    // invariant-culture literals instead of parameters, so 2 < 3 becomes (2 < 3)
                    // and no parameter names are generated.
                    var isStrConst = (expression.Left as ConstantExpression)?.Type == DataType.Integer && (expression.Right as ConstantExpression)?.Type == DataType.Integer;

                    _buffer.Append('(');
                    if (isStrConst)
                        _buffer.Append(((int)((ConstantExpression)expression.Left).Value).ToString(CultureInfo.InvariantCulture));
                    else
                        Visit(expression.Left);
                    _buffer.Append(' ');
                    _buffer.Append(BINARY_OPERATOR[(int)expression.Operator]);
                    _buffer.Append(' ');
                    if (isStrConst)
                        _buffer.Append(((int)((ConstantExpression)expression.Right).Value).ToString(CultureInfo.InvariantCulture));
                    else
                        Visit(expression.Right);
                    _buffer.Append(')');
                    return expression;
            }
        }

        /// <summary>
        /// Unary operators other than Not and Minus write no prefix and emit only the operand.
        /// </summary>
        protected override WhereExpression VisitUnary(UnaryExpression expression)
        {
            switch (expression.Operator)
            {
                case UnaryOperator.Not:
                    _buffer.Append("NOT ");
                    break;
                case UnaryOperator.Minus:
                    _buffer.Append("- ");
                    break;
            }

            Visit(expression.Expression);
            return expression;
        }

        /// <summary>
        /// Writes the items separated by ", " without parentheses, which the enclosing IN branch
        /// supplies; an empty list writes nothing.
        /// </summary>
        protected override WhereExpression VisitList(ListExpression expression)
        {
            for (var i = 0; i < expression.Count; i++)
            {
                if (i > 0)
                    _buffer.Append(", ");
                Visit(expression[i]);
            }

            return expression;
        }

        /// <summary>
        /// Writes the expression's own parameter name behind a colon, so the stored name must not
        /// include one.
        /// </summary>
        protected override WhereExpression VisitParameter(ParameterExpression expression)
        {
            _buffer.Append(':');
            _buffer.Append(expression.ParameterName);
            return expression;
        }

        protected override WhereExpression VisitConstant(ConstantExpression expression)
        {
            // Booleans are written inline as 1 and 0 rather than bound as parameters.
            if (expression.Value is bool)
            {
                if ((bool)expression.Value)
                {
                    _buffer.Append('1');
                }
                else
                {
                    _buffer.Append('0');
                }

                return expression;
            }

            // A null value is written as the NULL literal; any other value gets a generated name
            // stored back on the expression so the caller can bind the value under that name, and
            // keeps that name when the expression is written again.
            if (expression.Value == null)
            {
                VisitNull(null);
            }
            else
            {
                // Generated names already carry the leading colon, unlike the names written by
                // VisitParameter.
                expression.ParameterName = expression.ParameterName ?? GenerateParameterName();
                _buffer.Append(expression.ParameterName);
            }

            return expression;
        }

        /// <summary>
        /// Joins table and field as Table.Field before quoting, so QuoteIdentifier receives the
        /// dotted name; without a connection the name is written unquoted.
        /// </summary>
        protected override WhereExpression VisitField(FieldExpression expression)
        {
            var fieldName = expression.FieldName;
            if (!string.IsNullOrEmpty(expression.TableName))
                fieldName = string.Format("{0}.{1}", expression.TableName, fieldName);

            if (_connection != null)
                fieldName = _connection.DatabaseProfile.QuoteIdentifier(fieldName);

            _buffer.Append(fieldName);
            return expression;
        }

        protected override WhereExpression VisitNull(NullExpression expression)
        {
            _buffer.Append("NULL");
            return expression;
        }

        protected override WhereExpression VisitMacro(MacroExpression expression)
        {
            throw new NotImplementedException("Writing MacroExpression is not implemented");
        }

        /// <summary>
        /// Written as (x BETWEEN lo AND hi); constants in the bounds get parameter names like any
        /// other constant.
        /// </summary>
        protected override WhereExpression VisitBetween(BetweenExpression expression)
        {
            _buffer.Append('(');
            Visit(expression.Expression);
            _buffer.Append(" BETWEEN ");
            Visit(expression.Lower);
            _buffer.Append(" AND ");
            Visit(expression.Upper);
            _buffer.Append(')');

            return expression;
        }

        protected override WhereExpression VisitDateTimeNow(DateTimeNowExpression expression)
        {
            var macroProcessor = MacroProcessor;
            _buffer.Append(macroProcessor.ComposeMacroCall(SqlMacroProcessor.MacroKind.DateTimeNow));
            return expression;
        }

        protected override WhereExpression VisitDateTimeToday(DateTimeTodayExpression expression)
        {
            var macroProcessor = MacroProcessor;
            _buffer.Append(macroProcessor.ComposeMacroCall(SqlMacroProcessor.MacroKind.DateTimeToday));
            return expression;
        }

        /// <summary>
        /// The inner expression's SQL is built in a separate buffer so it can be passed as a macro
        /// argument instead of being appended; the part is passed as the enum member's name.
        /// </summary>
        protected override WhereExpression VisitDateTimePart(DateTimePartExpression expression)
        {
            var macroProcessor = MacroProcessor;

            StashBuffer();
            var generatedExpression = GenerateSql(expression.Expression);
            RestoreBuffer();

            _buffer.Append(macroProcessor.ComposeMacroCall(
                SqlMacroProcessor.MacroKind.DatePart, generatedExpression, expression.Part.ToString()));
            return expression;
        }

        protected override WhereExpression VisitFunctionCall(FunctionCallExpression expression)
        {
            var macroProcessor = MacroProcessor;

            StashBuffer();
            var generatedExpression = GenerateSql(expression.Expression);
            RestoreBuffer();

            // A function kind not listed below leaves kind at the enum's default value.
            var kind = default(SqlMacroProcessor.MacroKind);

            switch (expression.FunctionKind)
            {
                case FunctionKind.Trim:
                    kind = SqlMacroProcessor.MacroKind.Trim;
                    break;
                case FunctionKind.TrimLeft:
                    kind = SqlMacroProcessor.MacroKind.TrimLeft;
                    break;
                case FunctionKind.TrimRight:
                    kind = SqlMacroProcessor.MacroKind.TrimRight;
                    break;
                case FunctionKind.Length:
                    kind = SqlMacroProcessor.MacroKind.Length;
                    break;
                case FunctionKind.UpperCase:
                    kind = SqlMacroProcessor.MacroKind.UpperCase;
                    break;
                case FunctionKind.LowerCase:
                    kind = SqlMacroProcessor.MacroKind.LowerCase;
                    break;
            }

            _buffer.Append(macroProcessor.ComposeMacroCall(kind, generatedExpression));
            return expression;
        }

        #endregion

        #region Constructors

        public WhereSQLGenerator()
        {
            _buffer = new StringBuilder(200);
            _bufferStash = new Stack<StringBuilder>();
        }

        /// <summary>
        /// Only this constructor supplies the connection used for identifier quoting and macro
        /// rendering.
        /// </summary>
        public WhereSQLGenerator(IAbstractConnection connection) : this()
        {
            _connection = connection;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Visits into the current buffer and returns all of its content; the buffer is not
        /// cleared, so a second call on the same instance returns the earlier text followed by the
        /// new text. The stash in the visit methods gives each nested call an empty buffer.
        /// </summary>
        public string GenerateSql(WhereExpression expression)
        {
            Visit(expression);
            return _buffer.ToString();
        }

        #endregion

        #region Overriden methods

        /// <summary>
        /// Returns whatever has been written so far, including text from earlier GenerateSql calls.
        /// </summary>
        public override string ToString()
        {
            return _buffer.ToString();
        }

        #endregion
    }
}
