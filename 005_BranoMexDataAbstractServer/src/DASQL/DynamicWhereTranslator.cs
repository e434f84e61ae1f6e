/*
 * Converts a client-side dynamic where tree (the Expressions namespace) into the parsed SQL
 * expression tree and merges it into a query's condition. Translate starts a fresh translator, and
 * TranslateExpression dispatches on Kind to one method per node kind; each of these translates its
 * children recursively through the same dispatcher. Operators and constants are mapped one to one,
 * with two rewrites: comparisons with NULL become IS NULL or IS NOT NULL, and floats and dates are
 * reformatted. Combine joins the result with AND and returns the non-null side when one side is
 * missing.
 */
namespace BranoMex.DataAbstract.Server.DASQL {
  using System;
  using BranoMex.DataAbstract.Schema;
  using Expressions = BranoMex.DataAbstract.Expressions;


  public sealed partial class DynamicWhereTranslator {
    Expression TranslateBinary(Expressions.BinaryExpression expression) {
      var op = TranslateOperator(expression.Operator);
      var left = this.TranslateExpression(expression.Left);
      var right = this.TranslateExpression(expression.Right);

      // A NULL on the left is swapped to the right so both orders take the same path: NULL = Name
      // is handled as Name = NULL.
      if ((left as ValueExpression)?.Type == ValueType.Null) {
        var t = right;
        right = left;
        left = t;
      }

      // Only equality and inequality with NULL are rewritten, to Name IS NULL and Name IS NOT
      // NULL. Any other operator keeps the NULL literal in a plain binary expression.
      if ((right as ValueExpression)?.Type == ValueType.Null) {
        var unary = new UnaryExpression();
        unary.Value = left;

        if (op == BinaryOperator.Equals) {
          unary.Operator = UnaryOperator.IsNull;
          return unary;
        } else if (op == BinaryOperator.NotEquals) {
          unary.Operator = UnaryOperator.IsNotNull;
          return unary;
        }
      }

      return new BinaryExpression(null, op, left, right);
    }

    Expression TranslateUnary(Expressions.UnaryExpression expression) {
      var result = new UnaryExpression();
      result.Operator = TranslateUnaryOperator(expression.Operator);
      result.Value = this.TranslateExpression(expression.Expression);
      return result;
    }

    Expression TranslateList(Expressions.ListExpression expression) {
      // Each element is translated in order, so the list keeps the source's order and count.
      var result = new ValueListExpression();
      for (var i = 0; i != expression.Count; i++) {
        result.Items.Add(this.TranslateExpression(expression[i]));
      }

      return result;
    }

    Expression TranslateMacro(Expressions.MacroExpression expression) {
      // A macro call is kept as a function call of the same name and arguments.
      var result = new CustomFunctionExpression(null);
      result.Identifier = expression.Name;
      for (var i = 0; i != expression.Count; i++) {
        result.Parameters.Add(this.TranslateExpression(expression[i]));
      }

      return result;
    }

    Expression TranslateParameter(Expressions.ParameterExpression expression) {
      var result = new ParameterExpression();
      result.Identifier = expression.ParameterName;
      return result;
    }

    /// <summary>
    /// Numeric kinds become decimal NumberExpressions, text-like kinds and Guid become
    /// StringExpressions, and Boolean and Unknown become ValueExpressions. Blob throws
    /// NotSupportedException. Any type not listed yields null, which Combine treats as no filter
    /// when it is the whole tree.
    /// </summary>
    Expression TranslateConstant(Expressions.ConstantExpression expression) {
      switch (expression.Type) {
        case DataType.AutoInc:
        case DataType.Integer:
        case DataType.LargeInt:
        case DataType.LargeAutoInc:
        case DataType.Byte:
        case DataType.ShortInt:
        case DataType.Word:
        case DataType.SmallInt:
        case DataType.Cardinal:
        case DataType.LargeUInt: {
          var result = new NumberExpression();
          result.Value = Convert.ToDecimal(expression.Value);
          return result;
        }

        case DataType.String:
        case DataType.Memo:
        case DataType.WideString:
        case DataType.WideMemo:
        case DataType.Guid:
        case DataType.Xml:
        case DataType.FixedChar:
        case DataType.FixedWideChar: {
          var result = new StringExpression();
          // Guid and Xml values are also carried as their ToString text.
          result.Value = expression.Value.ToString();
          return result;
        }

        case DataType.Boolean: {
          var result = new ValueExpression();
          result.Type = ((bool)expression.Value) ? ValueType.True : ValueType.False;
          return result;
        }

        case DataType.Unknown: {
          var result = new ValueExpression();
          result.Type = ValueType.Unknown;
          return result;
        }

        case DataType.Currency: {
          var result = new NumberExpression();
          result.Value = Convert.ToDecimal(expression.Value);
          return result;
        }

        case DataType.DateTime: {
          var result = new StringExpression();
          // Seconds are the finest unit kept, so milliseconds are dropped.
          result.Value = Convert.ToDateTime(expression.Value).ToString("yyyy-MM-dd HH:mm:ss");
          return result;
        }

        case DataType.Decimal: {
          var result = new NumberExpression();
          result.Value = Convert.ToDecimal(expression.Value);
          return result;
        }

        // Example: a double 1E+20 prints as 1E+20 and parses to 100000000000000000000. A value
        // outside decimal's range makes decimal.Parse throw OverflowException.
        case DataType.Float:
        case DataType.SingleFloat: {
          var result = new NumberExpression();
          // Floats are written and parsed as text in the invariant culture, exponent form allowed.
          result.Value = decimal.Parse(Convert.ToString(expression.Value, System.Globalization.CultureInfo.InvariantCulture), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo);
          return result;
        }

        case DataType.Blob:
          throw new NotSupportedException();

        default:
          return null;
      }
    }

    Expression TranslateField(Expressions.FieldExpression expression) {
      var result = new IdentifierExpression();
      // The prefix is set only for a non-empty table name, so an unqualified field stays a bare
      // identifier.
      if (!string.IsNullOrEmpty(expression.TableName))
        result.Prefix = expression.TableName;
      result.Identifier = expression.FieldName;
      return result;
    }

    Expression TranslateNull(Expressions.NullExpression expression) {
      var result = new ValueExpression();
      result.Type = ValueType.Null;
      return result;
    }

    Expression TranslateBetween(Expressions.BetweenExpression expression) {
      var result = new BetweenExpression();
      // The source between carries no negation, so the result is a positive BETWEEN.
      result.Not = false;
      result.Value = this.TranslateExpression(expression.Expression);
      result.Lower = this.TranslateExpression(expression.Lower);
      result.Upper = this.TranslateExpression(expression.Upper);
      return result;
    }

    /// <summary>
    /// A null input or an unlisted kind gives null. Each case casts with as, so a node's Kind must
    /// match its runtime type for the branch to receive it.
    /// </summary>
    Expression TranslateExpression(Expressions.WhereExpression expression) {
      if (expression == null)
        return null;

      switch (expression.Kind) {
        case Expressions.WhereKind.Binary:
          return this.TranslateBinary(expression as Expressions.BinaryExpression);

        case Expressions.WhereKind.Unary:
          return this.TranslateUnary(expression as Expressions.UnaryExpression);

        case Expressions.WhereKind.List:
          return this.TranslateList(expression as Expressions.ListExpression);

        case Expressions.WhereKind.Parameter:
          return this.TranslateParameter(expression as Expressions.ParameterExpression);

        case Expressions.WhereKind.Constant:
          return this.TranslateConstant(expression as Expressions.ConstantExpression);

        case Expressions.WhereKind.Field:
          return this.TranslateField(expression as Expressions.FieldExpression);

        case Expressions.WhereKind.Null:
          return this.TranslateNull(expression as Expressions.NullExpression);

        case Expressions.WhereKind.Macro:
          return this.TranslateMacro(expression as Expressions.MacroExpression);

        case Expressions.WhereKind.Between:
          return this.TranslateBetween(expression as Expressions.BetweenExpression);

        default:
          return null;
      }
    }

    /// <summary>
    /// Creates a translator per call and translates the whole tree from its root.
    /// </summary>
    public static Expression Translate(Expressions.WhereExpression dynamicWhere) {
      var translator = new DynamicWhereTranslator();
      return translator.TranslateExpression(dynamicWhere);
    }

    /// <summary>
    /// Maps operators one to one, for example Addition to Plus and Greater to GreaterThan. An
    /// operator without a case becomes default(BinaryOperator).
    /// </summary>
    static BinaryOperator TranslateOperator(Expressions.BinaryOperator @operator) {
      switch (@operator) {
        case Expressions.BinaryOperator.Addition: return BinaryOperator.Plus;
        case Expressions.BinaryOperator.And: return BinaryOperator.And;
        case Expressions.BinaryOperator.Divide: return BinaryOperator.Divide;
        case Expressions.BinaryOperator.Equal: return BinaryOperator.Equals;
        case Expressions.BinaryOperator.Greater: return BinaryOperator.GreaterThan;
        case Expressions.BinaryOperator.GreaterOrEqual: return BinaryOperator.GreaterOrEqualThan;
        case Expressions.BinaryOperator.In: return BinaryOperator.In;
        case Expressions.BinaryOperator.Less: return BinaryOperator.LessThan;
        case Expressions.BinaryOperator.LessOrEqual: return BinaryOperator.LessOrEqualThan;
        case Expressions.BinaryOperator.Like: return BinaryOperator.Like;
        case Expressions.BinaryOperator.Multiply: return BinaryOperator.Multiply;
        case Expressions.BinaryOperator.NotEqual: return BinaryOperator.NotEquals;
        case Expressions.BinaryOperator.NotIn: return BinaryOperator.NotIn;
        case Expressions.BinaryOperator.Or: return BinaryOperator.Or;
        case Expressions.BinaryOperator.Subtraction: return BinaryOperator.Minus;
        default: return default(BinaryOperator);
      }
    }

    /// <summary>
    /// Only Minus and Not have counterparts; anything else becomes default(UnaryOperator).
    /// </summary>
    static UnaryOperator TranslateUnaryOperator(Expressions.UnaryOperator @operator) {
      switch (@operator) {
        case Expressions.UnaryOperator.Minus: return UnaryOperator.Minus;
        case Expressions.UnaryOperator.Not: return UnaryOperator.Not;
        default: return default(UnaryOperator);
      }
    }

    /// <summary>
    /// The dynamic condition goes on the left of the AND and the query's own condition on the
    /// right. Example: a query with WHERE A = 1 and a dynamic B = 2 give B = 2 AND A = 1. With no
    /// query condition the result is just B = 2.
    /// </summary>
    public static Expression Combine(Expression queryWhere, Expressions.WhereExpression dynamicWhere) {
      var dynamicExp = Translate(dynamicWhere);
      if (dynamicExp == null)
        return queryWhere;

      if (queryWhere == null)
        return dynamicExp;

      return new BinaryExpression(null, BinaryOperator.And, dynamicExp, queryWhere);
    }
  }

}
