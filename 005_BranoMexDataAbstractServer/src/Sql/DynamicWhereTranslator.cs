/*
 * Turns a dynamic where tree into the SQL expression tree used by the query pipeline. Visit
 * dispatches on each node's Kind to a per-kind visitor, which rebuilds the node and visits its
 * children recursively, while TranslateOperator and TranslateUnaryOperator map the operator enums.
 * Translate runs a fresh translator over one tree and Combine ANDs the result onto an existing
 * WHERE condition; no state is kept between calls.
 */
using System;
using System.Collections.Generic;
using DynamicWhere = BranoMex.DataAbstract.Expressions;

namespace BranoMex.DataAbstract.Server.Sql
{
    public sealed partial class DynamicWhereTranslator
    {
        /// <summary>
        /// Both operands are translated first; a comparison against NULL on the right is then
        /// rewritten as a unary test, so Field = NULL becomes IS NULL and Field &lt;&gt; NULL
        /// becomes IS NOT NULL. Only the right operand is checked, so NULL = Field and other
        /// operators with NULL stay binary.
        /// </summary>
        private Expression VisitBinary(DynamicWhere.BinaryExpression expression)
        {
            var op = TranslateOperator(expression.Operator);
            var left = this.Visit(expression.Left);
            var right = this.Visit(expression.Right);

            if (right is ValueExpression && (right as ValueExpression).Type == ValueType.Null)
            {
                var unaryExpression = new UnaryExpression();
                unaryExpression.Value = left;
                if (op == BinaryOperator.Equals)
                {
                    unaryExpression.Operator = UnaryOperator.IsNull;
                    return unaryExpression;
                }

                if (op == BinaryOperator.NotEquals)
                {
                    unaryExpression.Operator = UnaryOperator.IsNotNull;
                    return unaryExpression;
                }
            }

            return new BinaryExpression(null, op, left, right);
        }

        /// <summary>
        /// Maps the operator and translates the single operand; the operand is null when the inner
        /// expression is null.
        /// </summary>
        private Expression VisitUnary(DynamicWhere.UnaryExpression expression)
        {
            var unary = new UnaryExpression();
            unary.Operator = TranslateUnaryOperator(expression.Operator);
            unary.Value = this.Visit(expression.Expression);

            return unary;
        }

        /// <summary>
        /// Keeps item order, translating each list member, such as the values on the right of an
        /// IN.
        /// </summary>
        private Expression VisitList(DynamicWhere.ListExpression expression)
        {
            var list = new ValueList();
            for (int i = 0; i < expression.Count; i++)
                list.Items.Add(this.Visit(expression[i]));

            return list;
        }

        /// <summary>
        /// Only the parameter name is carried over into the SQL identifier.
        /// </summary>
        private Expression VisitParameter(DynamicWhere.ParameterExpression expression)
        {
            var parameter = new ParameterExpression();
            parameter.Identifier = expression.ParameterName;

            return parameter;
        }

        /// <summary>
        /// Picks the SQL literal by declared data type: integer kinds, Currency and Decimal become
        /// decimal numbers; text kinds, Guid and Xml become strings via ToString; Boolean becomes a
        /// true or false value; DateTime becomes a string in yyyy-MM-dd HH:mm:ss form with a
        /// 24-hour clock and no fractions; Blob throws NotSupportedException; any type not listed
        /// yields null.
        /// </summary>
        private Expression VisitConstant(DynamicWhere.ConstantExpression expression)
        {
            switch (expression.Type)
            {
                case BranoMex.DataAbstract.Schema.DataType.AutoInc:
                case BranoMex.DataAbstract.Schema.DataType.Integer:
                case BranoMex.DataAbstract.Schema.DataType.LargeInt:
                case BranoMex.DataAbstract.Schema.DataType.LargeAutoInc:
                case BranoMex.DataAbstract.Schema.DataType.Byte:
                case BranoMex.DataAbstract.Schema.DataType.ShortInt:
                case BranoMex.DataAbstract.Schema.DataType.Word:
                case BranoMex.DataAbstract.Schema.DataType.SmallInt:
                case BranoMex.DataAbstract.Schema.DataType.Cardinal:
                case BranoMex.DataAbstract.Schema.DataType.LargeUInt:
                    return new NumberExpression() { Value = Convert.ToDecimal(expression.Value) };

                case BranoMex.DataAbstract.Schema.DataType.String:
                case BranoMex.DataAbstract.Schema.DataType.Memo:
                case BranoMex.DataAbstract.Schema.DataType.WideString:
                case BranoMex.DataAbstract.Schema.DataType.WideMemo:
                case BranoMex.DataAbstract.Schema.DataType.Guid:
                case BranoMex.DataAbstract.Schema.DataType.Xml:
                case BranoMex.DataAbstract.Schema.DataType.FixedChar:
                case BranoMex.DataAbstract.Schema.DataType.FixedWideChar:
                    return new StringExpression() { Value = expression.Value.ToString() };

                case BranoMex.DataAbstract.Schema.DataType.Boolean:
                    // The cast unboxes, so a stored value that is not a Boolean throws
                    // InvalidCastException.
                    return new ValueExpression() { Type = (Boolean)expression.Value ? ValueType.SingleValue_True : ValueType.SingleValue_False };

                case BranoMex.DataAbstract.Schema.DataType.Unknown:
                    return new ValueExpression() { Type = ValueType.Unknown };

                case BranoMex.DataAbstract.Schema.DataType.Currency:
                    return new NumberExpression() { Value = Convert.ToDecimal(expression.Value) };

                case BranoMex.DataAbstract.Schema.DataType.DateTime:
                    return new StringExpression() { Value = Convert.ToDateTime(expression.Value).ToString("yyyy-MM-dd HH:mm:ss") };

                case BranoMex.DataAbstract.Schema.DataType.Decimal:
                    return new NumberExpression() { Value = Convert.ToDecimal(expression.Value) };

                case BranoMex.DataAbstract.Schema.DataType.Float:
                case BranoMex.DataAbstract.Schema.DataType.SingleFloat:
                    // Floats go through their invariant string form and are parsed back as
                    // decimal, so 1.5 becomes "1.5" and then 1.5m; exponent notation is accepted,
                    // but magnitudes beyond the decimal range, such as 1E+30, throw
                    // OverflowException.
                    return new NumberExpression() { Value = Decimal.Parse(Convert.ToString(expression.Value, System.Globalization.CultureInfo.InvariantCulture), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo) };

                case BranoMex.DataAbstract.Schema.DataType.Blob:
                    throw new NotSupportedException();
            }

            return null;
        }

        /// <summary>
        /// A non-empty table name becomes the prefix, so table Orders and field ID give Orders.ID,
        /// while an empty or null table name leaves just ID.
        /// </summary>
        private Expression VisitField(DynamicWhere.FieldExpression expression)
        {
            var field = new IdentifierExpression();
            if (!String.IsNullOrEmpty(expression.TableName))
                field.Prefix = expression.TableName;

            field.Identifier = expression.FieldName;
            return field;
        }

        /// <summary>
        /// Produces the Null value that VisitBinary looks for when rewriting = and &lt;&gt; into IS
        /// NULL tests.
        /// </summary>
        private Expression VisitNull(DynamicWhere.NullExpression expression)
        {
            var value = new ValueExpression();
            value.Type = ValueType.Null;

            return value;
        }

        /// <summary>
        /// A null tree translates to null; each node is cast with as, so a node whose Kind does not
        /// match its type reaches its visitor as null, and a Kind not listed returns null.
        /// </summary>
        private Expression Visit(DynamicWhere.WhereExpression expression)
        {
            if (expression == null)
                return null;

            switch (expression.Kind)
            {
                case DynamicWhere.WhereKind.Binary:
                    return this.VisitBinary(expression as DynamicWhere.BinaryExpression);

                case DynamicWhere.WhereKind.Constant:
                    return this.VisitConstant(expression as DynamicWhere.ConstantExpression);

                case DynamicWhere.WhereKind.Field:
                    return this.VisitField(expression as DynamicWhere.FieldExpression);

                case DynamicWhere.WhereKind.List:
                    return this.VisitList(expression as DynamicWhere.ListExpression);

                case DynamicWhere.WhereKind.Macro:
                    return this.VisitMacro(expression as DynamicWhere.MacroExpression);

                case DynamicWhere.WhereKind.Null:
                    return this.VisitNull(expression as DynamicWhere.NullExpression);

                case DynamicWhere.WhereKind.Parameter:
                    return this.VisitParameter(expression as DynamicWhere.ParameterExpression);

                case DynamicWhere.WhereKind.Unary:
                    return this.VisitUnary(expression as DynamicWhere.UnaryExpression);
            }

            return null;
        }

        /// <summary>
        /// Most operators map one to one under SQL names, e.g. Addition to Plus and Greater to
        /// GreaterThan; Xor maps to None, and any operator not listed gets the enum's default.
        /// </summary>
        private static BinaryOperator TranslateOperator(DynamicWhere.BinaryOperator @operator)
        {
            switch (@operator)
            {
                case DynamicWhere.BinaryOperator.Addition:
                    return BinaryOperator.Plus;

                case DynamicWhere.BinaryOperator.And:
                    return BinaryOperator.And;

                case DynamicWhere.BinaryOperator.Divide:
                    return BinaryOperator.Divide;

                case DynamicWhere.BinaryOperator.Equal:
                    return BinaryOperator.Equals;

                case DynamicWhere.BinaryOperator.Greater:
                    return BinaryOperator.GreaterThan;

                case DynamicWhere.BinaryOperator.GreaterOrEqual:
                    return BinaryOperator.GreaterOrEqualThan;

                case DynamicWhere.BinaryOperator.In:
                    return BinaryOperator.In;

                case DynamicWhere.BinaryOperator.Less:
                    return BinaryOperator.LessThan;

                case DynamicWhere.BinaryOperator.LessOrEqual:
                    return BinaryOperator.LessOrEqualThan;

                case DynamicWhere.BinaryOperator.Like:
                    return BinaryOperator.Like;

                case DynamicWhere.BinaryOperator.Multiply:
                    return BinaryOperator.Multiply;

                case DynamicWhere.BinaryOperator.NotEqual:
                    return BinaryOperator.NotEquals;

                case DynamicWhere.BinaryOperator.Or:
                    return BinaryOperator.Or;

                case DynamicWhere.BinaryOperator.Subtraction:
                    return BinaryOperator.Minus;

                case DynamicWhere.BinaryOperator.Xor:
                    return BinaryOperator.None;
            }

            return default(BinaryOperator);
        }

        /// <summary>
        /// Only Minus and Not have counterparts; any other operator falls back to the enum's
        /// default.
        /// </summary>
        private static UnaryOperator TranslateUnaryOperator(DynamicWhere.UnaryOperator @operator)
        {
            switch (@operator)
            {
                case DynamicWhere.UnaryOperator.Minus:
                    return UnaryOperator.Minus;

                case DynamicWhere.UnaryOperator.Not:
                    return UnaryOperator.Not;
            }

            return default(UnaryOperator);
        }

        /// <summary>
        /// Creates a new translator per call and returns null for a null tree.
        /// </summary>
        public static Expression Translate(BranoMex.DataAbstract.Expressions.WhereExpression dynamicWhere)
        {
            var translator = new DynamicWhereTranslator();
            return translator.Visit(dynamicWhere);
        }

        /// <summary>
        /// Keeps the query's own condition when the dynamic part translates to null, uses the
        /// dynamic part alone when the query has none, and otherwise ANDs them with the dynamic
        /// part first: WHERE A = 1 plus dynamic B = 2 gives (B = 2) AND (A = 1).
        /// </summary>
        public static Expression Combine(Expression queryWhere, BranoMex.DataAbstract.Expressions.WhereExpression dynamicWhere)
        {
            var transDynWhere = Translate(dynamicWhere);
            if (transDynWhere == null)
                return queryWhere;

            if (queryWhere == null)
                return transDynWhere;

            //Solely "and" operator allowed. 
            return new BinaryExpression(null, BinaryOperator.And, transDynWhere, queryWhere);
        }
    }
}
