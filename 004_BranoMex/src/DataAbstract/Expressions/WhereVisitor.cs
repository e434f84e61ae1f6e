/*
 * Base tree walker for where expressions. Visit dispatches on Kind to a method for each kind of
 * node. The methods for nodes with children visit each child, build a new node only when some
 * child comes back as a different instance, and otherwise return the original node. A subclass can
 * rewrite part of a tree by overriding one method and returning a new node, while every untouched
 * subtree stays shared. It can also just inspect nodes by overriding a method and calling base, as
 * the validator does. Leaf kinds such as parameter, constant, field and null return themselves.
 */
using System.Collections.Generic;

namespace BranoMex.DataAbstract.Expressions
{
    public class WhereVisitor
    {
        protected virtual WhereExpression Visit(WhereExpression expression)
        {
            // A null child, such as a missing operand, gives null back instead of throwing.
            if(expression == null)
                return null;
            
            // Kind decides which cast and method are used. A Kind with no case here yields null,
            // so a new node kind needs its own case.
            switch (expression.Kind)
            {
                case WhereKind.Binary:
                    return VisitBinary(expression as BinaryExpression);

                case WhereKind.Constant:
                    return VisitConstant(expression as ConstantExpression);

                case WhereKind.Field:
                    return VisitField(expression as FieldExpression);

                case WhereKind.List:
                    return VisitList(expression as ListExpression);

                case WhereKind.Macro:
                    return VisitMacro(expression as MacroExpression);

                case WhereKind.Null:
                    return VisitNull(expression as NullExpression);

                case WhereKind.Parameter:
                    return VisitParameter(expression as ParameterExpression);

                case WhereKind.Unary:
                    return VisitUnary(expression as UnaryExpression);

                case WhereKind.Between:
                    return VisitBetween(expression as BetweenExpression);

                case WhereKind.DateTimeNow:
                    return VisitDateTimeNow(expression as DateTimeNowExpression);

                case WhereKind.DateTimeToday:
                    return VisitDateTimeToday(expression as DateTimeTodayExpression);

                case WhereKind.DateTimePart:
                    return VisitDateTimePart(expression as DateTimePartExpression);

                case WhereKind.FunctionCall:
                    return VisitFunctionCall(expression as FunctionCallExpression);
            }

            return null;
        }

        protected virtual WhereExpression VisitBinary(BinaryExpression expression)
        {
            WhereExpression LeftExpression = Visit(expression.Left);
            WhereExpression RightExpression = Visit(expression.Right);

            // A new node is built only when a child changed. Otherwise the same instance is
            // returned, so a visit that changes nothing copies nothing.
            if ((LeftExpression != expression.Left) || (RightExpression != expression.Right))
                return new BinaryExpression(LeftExpression, RightExpression, expression.Operator);

            return expression;
        }

        protected virtual WhereExpression VisitUnary(UnaryExpression expression)
        {
            WhereExpression oWhereExpression = Visit(expression.Expression);

            if (oWhereExpression != expression.Expression)
                return new UnaryExpression(oWhereExpression, expression.Operator);

            return expression;
        }

        protected virtual WhereExpression VisitList(ListExpression expression)
        {
            List<WhereExpression> ExpressionsList = null;

            // Copying starts only at the first child that changes. For example, with items [a, b,
            // c] where b comes back as b2, the list is created at i = 1 holding a, then gets b2,
            // then c, and the result is a new ListExpression [a, b2, c].
            for (int i = 0; i < expression.Count; ++i)
            {
                WhereExpression ExpressionValue = Visit(expression[i]);

                if ((ExpressionValue != expression[i]) && (ExpressionsList == null))
                {
                    ExpressionsList = new List<WhereExpression>();

                    for (int j = 0; j < i; ++j)
                        ExpressionsList.Add(expression[j]);
                }

                if (ExpressionsList != null)
                    ExpressionsList.Add(ExpressionValue);
            }

            if (ExpressionsList != null)
                return new ListExpression(ExpressionsList.ToArray());

            return expression;
        }

        protected virtual WhereExpression VisitParameter(ParameterExpression expression)
        {
            return expression;
        }

        protected virtual WhereExpression VisitConstant(ConstantExpression expression)
        {
            return expression;
        }

        protected virtual WhereExpression VisitField(FieldExpression expression)
        {
            return expression;
        }

        protected virtual WhereExpression VisitNull(NullExpression expression)
        {
            return expression;
        }

        protected virtual WhereExpression VisitMacro(MacroExpression expression)
        {
            List<WhereExpression> ExpressionsList = null;

            // Uses the same copy-only-when-changed scheme as VisitList. The rebuilt macro keeps
            // the original Name.
            for (int i = 0; i < expression.Count; ++i)
            {
                WhereExpression ExpressionValue = Visit(expression[i]);

                if ((ExpressionValue != expression[i]) && (ExpressionsList == null))
                {
                    ExpressionsList = new List<WhereExpression>();

                    for (int j = 0; j < i; ++j)
                        ExpressionsList.Add(expression[j]);
                }

                if (ExpressionsList != null)
                    ExpressionsList.Add(ExpressionValue);
            }

            if (ExpressionsList != null)
                return new MacroExpression(expression.Name, ExpressionsList.ToArray());

            return expression;
        }

        protected virtual WhereExpression VisitBetween(BetweenExpression expression)
        {
            // The tested expression and both bounds are always visited, in that order, before
            // deciding whether to rebuild.
            WhereExpression TestExpression = Visit(expression.Expression);
            WhereExpression LowerExpression = Visit(expression.Lower);
            WhereExpression UpperExpression = Visit(expression.Upper);

            if ((LowerExpression != expression.Lower) || (UpperExpression != expression.Upper) || (TestExpression != expression.Expression))
                return new BetweenExpression(TestExpression, LowerExpression, UpperExpression);

            return expression;
        }

        protected virtual WhereExpression VisitDateTimeNow(DateTimeNowExpression expression)
        {
            return expression;
        }

        protected virtual WhereExpression VisitDateTimeToday(DateTimeTodayExpression expression)
        {
            return expression;
        }

        protected virtual WhereExpression VisitDateTimePart(DateTimePartExpression expression)
        {
            // A rebuilt node keeps the original Part, and only the inner expression is replaced.
            WhereExpression oDateTimeExpression = Visit(expression.Expression);
            if (oDateTimeExpression != expression.Expression)
                return new DateTimePartExpression(oDateTimeExpression, expression.Part);

            return expression;
        }

        protected virtual WhereExpression VisitFunctionCall(FunctionCallExpression expression)
        {
            // A rebuilt node keeps the original FunctionKind, and only the argument expression is
            // replaced.
            WhereExpression oFunctionExpression = Visit(expression.Expression);
            if (oFunctionExpression != expression.Expression)
                return new FunctionCallExpression(oFunctionExpression, expression.FunctionKind);

            return expression;
        }
    }
}
