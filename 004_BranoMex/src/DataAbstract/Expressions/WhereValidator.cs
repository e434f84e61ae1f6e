/*
 * Walks a where-expression tree with the base visitor and records rule violations. NOT must wrap a
 * binary node, unary minus must wrap a constant, and each field name must appear in an optional
 * list of allowed names, compared case-insensitively. Each violation gets a number and is appended
 * as one line to a text buffer. Validate clears that buffer and the counter before each run, so
 * one instance can be reused for validations done one after another, and it returns the number of
 * errors found.
 */
using System;
using System.Text;

namespace BranoMex.DataAbstract.Expressions
{
    public class WhereValidator : WhereVisitor
    {
        public WhereValidator()
        {
            FErrorsList = new StringBuilder();
        }

        private String[] FFieldNames;

        private int FErrorCount;
        private StringBuilder FErrorsList;

        /// <summary>
        /// Numbers count up within one Validate run. For example, the second problem produces
        /// "Error 2: message" followed by CRLF.
        /// </summary>
        private void AddError(String message)
        {
            FErrorCount++;
            FErrorsList.Append("Error ");
            FErrorsList.Append(FErrorCount.ToString());
            FErrorsList.Append(": ");
            FErrorsList.Append(message);
            FErrorsList.Append("\r\n");
        }

        private bool IsKnownFieldName(String field)
        {
            // A null list means no restriction is applied, so every field name is accepted.
            if (FFieldNames == null)
                return true;

            foreach (string knowField in FFieldNames)
            {
                if (String.Equals(knowField, field, StringComparison.OrdinalIgnoreCase))
                    return true;
            }

            return false;
        }

        protected override WhereExpression VisitUnary(UnaryExpression expression)
        {
            switch (expression.Operator)
            {
                case UnaryOperator.Not:
                    if (!(expression.Expression is BinaryExpression))
                        AddError("Unary expression NOT should contain binary expression inside.");
                    break;

                case UnaryOperator.Minus:
                    if (!(expression.Expression is ConstantExpression))
                        AddError("Unary expression MINUS should contain constant expression inside.");
                    break;
            }

            // Calls base so the inner expression is still visited. A NOT over a field therefore
            // reports the NOT error and also checks that field's name.
            return base.VisitUnary(expression);
        }

        protected override WhereExpression VisitField(FieldExpression expression)
        {
            if (!IsKnownFieldName(expression.FieldName))
                AddError(String.Format("Field \"{0}\" is not found in the table.", expression.FieldName));

            return base.VisitField(expression);
        }

        public int Validate(WhereExpression expression, String[] allowedFieldNames, out String errors)
        {
            FFieldNames = allowedFieldNames;
            // Clears the previous run's errors and count. Without this, a reused instance would
            // keep old errors and keep counting up from the old number.
            FErrorsList.Length = 0;
            FErrorCount = 0;
            Visit(expression);
            errors = FErrorsList.ToString();
            return FErrorCount;
        }

        public static int ValidateExpression(WhereExpression expression, String[] allowedFieldNames, out String errors)
        {
            var parser = new WhereValidator();
            return parser.Validate(expression, allowedFieldNames, out errors);
        }
    }
}
