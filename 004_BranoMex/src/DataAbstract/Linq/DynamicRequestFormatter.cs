/*
 * Translates a LINQ expression tree for a select over one table into a dynamic-where table
 * request. It collects the selected column names, the table name and the parameters, and builds a
 * where-expression tree from the filter. Every Visit override leaves its translation in fValue. A
 * parent node must copy that value out right after visiting each child and before visiting the
 * next, because the next visit overwrites it. Format starts the walk and then copies the collected
 * results into the TableRequestInfoV5. Any node kind that is not supported raises a LinqException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using BranoMex.DataAbstract.Expressions;
using BranoMex.DataAbstract.Schema;
using BranoMex.DataAbstract.Server;

namespace BranoMex.DataAbstract.Linq
{
	internal class DynamicRequestFormatter : ExpressionVisitor
	{
		/// <summary>
		/// Set only while still null, so the first select that supplies a parameter list keeps it
		/// for the life of this instance.
		/// </summary>
		private DataParameter[] fParameters;
		/// <summary>
		/// Scratch result of the most recently visited node, which each Visit override overwrites.
		/// After the whole walk it holds the where clause, or null when there is none.
		/// </summary>
		private BranoMex.DataAbstract.Expressions.WhereExpression fValue;
		/// <summary>
		/// Name read from the select's From source, and returned by Format.
		/// </summary>
		private string fTableName;
		/// <summary>
		/// Selected column names in column order, created again by each Format call.
		/// </summary>
		private List<string> fFieldNames;
		private ColumnSorting fSort;

		public DynamicRequestFormatter()
		{
		}

		/// <summary>
		/// Maps a comparison call to a where operator. The six named StringExtensions methods give
		/// the matching comparison, for example IsGreaterThan gives Greater. Any string method
		/// named Contains gives Like. Other StringExtensions methods and methods of other types
		/// return false with the default operator.
		/// </summary>
		private static bool TryConvertMethodToBinaryOperator(System.Reflection.MethodInfo methodInfo, out BranoMex.DataAbstract.Expressions.BinaryOperator @operator)
		{
			@operator = default(BranoMex.DataAbstract.Expressions.BinaryOperator);
			if (methodInfo.DeclaringType == typeof(StringExtensions))
			{
				string methodName = methodInfo.Name;
				if (string.Equals(methodName, "IsEqualTo"))
				{
					@operator = BinaryOperator.Equal;
				}
				else if (string.Equals(methodName, "IsNotEqualTo"))
				{
					@operator = BinaryOperator.NotEqual;
				}
				else if (string.Equals(methodName, "IsGreaterThan"))
				{
					@operator = BinaryOperator.Greater;
				}
				else if (string.Equals(methodName, "IsGreaterThanOrEqualTo"))
				{
					@operator = BinaryOperator.GreaterOrEqual;
				}
				else if (string.Equals(methodName, "IsLessThan"))
				{
					@operator = BinaryOperator.Less;
				}
				else
				{
					if (!string.Equals(methodName, "IsLessThanOrEqualTo"))
						return false;

					@operator = BinaryOperator.LessOrEqual;
				}
				return true;
			}
			// The match is by name only, so every string overload called Contains maps to Like.
			if (!(methodInfo.DeclaringType == typeof(string)) || !(methodInfo.Name == "Contains"))
				return false;

			@operator = BinaryOperator.Like;
			return true;
		}

		/// <summary>
		/// Maps string instance methods by name to where functions. Culture-specific and invariant
		/// case methods give the same kind, for example both ToUpper and ToUpperInvariant give
		/// UpperCase. Other string methods and methods of other types return false.
		/// </summary>
		private static bool TryConvertMethodToFunctionKind(System.Reflection.MethodInfo methodInfo, out FunctionKind functionKind)
		{
			functionKind = default(FunctionKind);
			if (methodInfo.DeclaringType != typeof(string))
				return false;
			string name = methodInfo.Name;
			if (string.Equals(name, "Trim"))
				functionKind = FunctionKind.Trim;
			else if (string.Equals(name, "TrimStart"))
				functionKind = FunctionKind.TrimLeft;
			else if (string.Equals(name, "TrimEnd"))
				functionKind = FunctionKind.TrimRight;
			else if (string.Equals(name, "ToLower") || string.Equals(name, "ToLowerInvariant"))
				functionKind = FunctionKind.LowerCase;
			else if (string.Equals(name, "ToUpper") || string.Equals(name, "ToUpperInvariant"))
				functionKind = FunctionKind.UpperCase;
			else
				return false;

			return true;
		}

		/// <summary>
		/// Fills the request from the tree and returns the table name. WhereClause is written only
		/// when a filter was built; otherwise the request keeps whatever value it already had
		/// there.
		/// </summary>
		public string Format(Expression value, TableRequestInfoV5 request)
		{
			this.fFieldNames = new List<string>();
			this.fSort = null;
			this.Visit(value);
			// Copies the names into a new array sized to the count, so a select with no columns
			// gives an empty array.
			request.DynamicSelectFieldNames = new string[this.fFieldNames.Count];
			for (int index = 0; index < this.fFieldNames.Count; ++index)
				request.DynamicSelectFieldNames[index] = this.fFieldNames[index];
			request.Sorting = this.fSort;
			if (this.fValue != null)
				request.WhereClause = this.fValue.ToXmlNode();
			request.Parameters = this.fParameters;
			request.MaxRecords = -1;
			return this.fTableName;
		}

		/// <summary>
		/// Visits the tested value, then the lower bound, then the upper bound. fValue is copied
		/// after each visit so that all three results feed one BetweenExpression.
		/// </summary>
		protected override Expression VisitBetween(BetweenExpression value)
		{
			this.Visit(value.Expression);
			BranoMex.DataAbstract.Expressions.WhereExpression whereExpression1 = this.fValue;
			this.Visit(value.Lower);
			BranoMex.DataAbstract.Expressions.WhereExpression whereExpression2 = this.fValue;
			this.Visit(value.Upper);
			BranoMex.DataAbstract.Expressions.WhereExpression whereExpression3 = this.fValue;
			this.fValue = (BranoMex.DataAbstract.Expressions.WhereExpression)new BranoMex.DataAbstract.Expressions.BetweenExpression(whereExpression1, whereExpression2, whereExpression3);
			return (Expression)value;
		}

		/// <summary>
		/// Both operands are translated and saved before the node type is checked, so an
		/// unsupported operand fails before an unsupported operator does. Checked and unchecked
		/// arithmetic map to the same operator, as do And/AndAlso and Or/OrElse. For example, a
		/// &gt; 5 &amp;&amp; b == null becomes And(Greater(a, 5), Equal(b, Null)).
		/// </summary>
		protected override Expression VisitBinary(System.Linq.Expressions.BinaryExpression value)
		{
			this.Visit(value.Left);
			BranoMex.DataAbstract.Expressions.WhereExpression whereExpression1 = this.fValue;
			this.Visit(value.Right);
			BranoMex.DataAbstract.Expressions.WhereExpression whereExpression2 = this.fValue;
			switch (value.NodeType)
			{
				case ExpressionType.Add:
				case ExpressionType.AddChecked:
					this.fValue = (BranoMex.DataAbstract.Expressions.WhereExpression)new BranoMex.DataAbstract.Expressions.BinaryExpression(whereExpression1, whereExpression2, BranoMex.DataAbstract.Expressions.BinaryOperator.Addition);
					break;
				case ExpressionType.And:
				case ExpressionType.AndAlso:
					this.fValue = (BranoMex.DataAbstract.Expressions.WhereExpression)new BranoMex.DataAbstract.Expressions.BinaryExpression(whereExpression1, whereExpression2, BranoMex.DataAbstract.Expressions.BinaryOperator.And);
					break;
				case ExpressionType.Subtract:
				case ExpressionType.SubtractChecked:
					this.fValue = (BranoMex.DataAbstract.Expressions.WhereExpression)new BranoMex.DataAbstract.Expressions.BinaryExpression(whereExpression1, whereExpression2, BranoMex.DataAbstract.Expressions.BinaryOperator.Subtraction);
					break;
				case ExpressionType.Divide:
					this.fValue = (BranoMex.DataAbstract.Expressions.WhereExpression)new BranoMex.DataAbstract.Expressions.BinaryExpression(whereExpression1, whereExpression2, BinaryOperator.Divide);
					break;
				case ExpressionType.Modulo:
					this.fValue = (BranoMex.DataAbstract.Expressions.WhereExpression)new BranoMex.DataAbstract.Expressions.BinaryExpression(whereExpression1, whereExpression2, BinaryOperator.Modulo);
					break;
				case ExpressionType.Multiply:
				case ExpressionType.MultiplyChecked:
					this.fValue = (BranoMex.DataAbstract.Expressions.WhereExpression)new BranoMex.DataAbstract.Expressions.BinaryExpression(whereExpression1, whereExpression2, BinaryOperator.Multiply);
					break;
				case ExpressionType.Or:
				case ExpressionType.OrElse:
					this.fValue = (BranoMex.DataAbstract.Expressions.WhereExpression)new BranoMex.DataAbstract.Expressions.BinaryExpression(whereExpression1, whereExpression2, BinaryOperator.Or);
					break;
				case ExpressionType.LessThan:
					this.fValue = (BranoMex.DataAbstract.Expressions.WhereExpression)new BranoMex.DataAbstract.Expressions.BinaryExpression(whereExpression1, whereExpression2, BranoMex.DataAbstract.Expressions.BinaryOperator.Less);
					break;
				case ExpressionType.LessThanOrEqual:
					this.fValue = (BranoMex.DataAbstract.Expressions.WhereExpression)new BranoMex.DataAbstract.Expressions.BinaryExpression(whereExpression1, whereExpression2, BranoMex.DataAbstract.Expressions.BinaryOperator.LessOrEqual);
					break;
				case ExpressionType.GreaterThan:
					this.fValue = (BranoMex.DataAbstract.Expressions.WhereExpression)new BranoMex.DataAbstract.Expressions.BinaryExpression(whereExpression1, whereExpression2, BranoMex.DataAbstract.Expressions.BinaryOperator.Greater);
					break;
				case ExpressionType.GreaterThanOrEqual:
					this.fValue = (BranoMex.DataAbstract.Expressions.WhereExpression)new BranoMex.DataAbstract.Expressions.BinaryExpression(whereExpression1, whereExpression2, BranoMex.DataAbstract.Expressions.BinaryOperator.GreaterOrEqual);
					break;
				case ExpressionType.Equal:
					this.fValue = (BranoMex.DataAbstract.Expressions.WhereExpression)new BranoMex.DataAbstract.Expressions.BinaryExpression(whereExpression1, whereExpression2, BranoMex.DataAbstract.Expressions.BinaryOperator.Equal);
					break;
				case ExpressionType.NotEqual:
					this.fValue = (BranoMex.DataAbstract.Expressions.WhereExpression)new BranoMex.DataAbstract.Expressions.BinaryExpression(whereExpression1, whereExpression2, BranoMex.DataAbstract.Expressions.BinaryOperator.NotEqual);
					break;
				default:
					throw new LinqException("Binary operator is not supported: " + (object)value.NodeType);
			}
			return (Expression)value;
		}

		/// <summary>
		/// A column becomes a field reference by its name. Returning the node itself is what lets
		/// VisitSelect recognise it as a ColumnExpression.
		/// </summary>
		protected override Expression VisitColumn(ColumnExpression value)
		{
			this.fValue = (BranoMex.DataAbstract.Expressions.WhereExpression)new BranoMex.DataAbstract.Expressions.FieldExpression(value.Name);
			return (Expression)value;
		}

		protected override Expression VisitConditional(System.Linq.Expressions.ConditionalExpression value)
		{
			throw new LinqException("IIF expressions not supported");
		}

		/// <summary>
		/// Picks the where data type from the runtime type of the value. Null becomes a
		/// NullExpression, and Guid is the only Object-coded type accepted. Integers, Char, Byte
		/// and other simple types fall to the untyped constructor. For example, 2.5 gives Float,
		/// 2.5f gives SingleFloat and 42 gives the untyped form.
		/// </summary>
		protected override Expression VisitConstant(System.Linq.Expressions.ConstantExpression value)
		{
			if (value.Value == null)
			{
				this.fValue = (BranoMex.DataAbstract.Expressions.WhereExpression)new BranoMex.DataAbstract.Expressions.NullExpression();
			}
			else
			{
				switch (System.Type.GetTypeCode(value.Value.GetType()))
				{
					case TypeCode.Boolean:
						this.fValue = (BranoMex.DataAbstract.Expressions.WhereExpression)new BranoMex.DataAbstract.Expressions.ConstantExpression(value.Value, DataType.Boolean);
						break;
					case TypeCode.Double:
						this.fValue = (BranoMex.DataAbstract.Expressions.WhereExpression)new BranoMex.DataAbstract.Expressions.ConstantExpression(value.Value, DataType.Float);
						break;
					case TypeCode.Object:
						if (!(value.Value is Guid))
							throw new LinqException("Constants of type " + value.Value.GetType().ToString() + " are not supported");
						this.fValue = (BranoMex.DataAbstract.Expressions.WhereExpression)new BranoMex.DataAbstract.Expressions.ConstantExpression(value.Value, DataType.Guid);
						break;
					case TypeCode.Single:
						this.fValue = (BranoMex.DataAbstract.Expressions.WhereExpression)new BranoMex.DataAbstract.Expressions.ConstantExpression(value.Value, DataType.SingleFloat);
						break;
					case TypeCode.String:
						this.fValue = (BranoMex.DataAbstract.Expressions.WhereExpression)new BranoMex.DataAbstract.Expressions.ConstantExpression(value.Value, DataType.WideString);
						break;
					case TypeCode.Decimal:
						this.fValue = (BranoMex.DataAbstract.Expressions.WhereExpression)new BranoMex.DataAbstract.Expressions.ConstantExpression(value.Value, DataType.Decimal);
						break;
					case TypeCode.DateTime:
						this.fValue = (BranoMex.DataAbstract.Expressions.WhereExpression)new BranoMex.DataAbstract.Expressions.ConstantExpression(value.Value, DataType.DateTime);
						break;
					default:
						this.fValue = (BranoMex.DataAbstract.Expressions.WhereExpression)new BranoMex.DataAbstract.Expressions.ConstantExpression(value.Value);
						break;
				}
			}
			return (Expression)value;
		}

		protected override Expression VisitJoin(JoinExpression value)
		{
			throw new LinqException("Join clause is not supported by the current LINQ processor. Check the UseDynamicWhere property of the data adapter");
		}

		protected override Expression VisitMemberAccess(System.Linq.Expressions.MemberExpression expression)
		{
			System.Reflection.MemberInfo member = expression.Member;
			// A member read off a MemberInit, such as A in new T { A = x }.A, is taken as the
			// field with the member's name, without visiting the initializer.
			if (expression.Expression.NodeType == ExpressionType.MemberInit)
			{
				this.fValue = (BranoMex.DataAbstract.Expressions.WhereExpression)new BranoMex.DataAbstract.Expressions.FieldExpression(member.Name);
				return (Expression)expression;
			}
			// s.Length becomes a Length function applied to the translated string.
			if (member.DeclaringType == typeof(string) && member.Name == "Length")
			{
				this.Visit(expression.Expression);
				BranoMex.DataAbstract.Expressions.WhereExpression whereExpression = this.fValue;
				this.fValue = (BranoMex.DataAbstract.Expressions.WhereExpression)new BranoMex.DataAbstract.Expressions.FunctionCallExpression(whereExpression, FunctionKind.Length);
				return (Expression)expression;
			}
			// Only the six listed DateTime parts are translated, for example d.Month gives
			// DateTimePartExpression(d, Month). Other DateTime members, such as DayOfWeek, leave
			// flag false and reach the throw below.
			if (member.DeclaringType == typeof(DateTime))
			{
				bool flag = true;
				DateTimePart dateTimePart = DateTimePart.Day;
				switch (member.Name)
				{
					case "Day":
						dateTimePart = DateTimePart.Day;
						break;
					case "Hour":
						dateTimePart = DateTimePart.Hour;
						break;
					case "Minute":
						dateTimePart = DateTimePart.Minute;
						break;
					case "Month":
						dateTimePart = DateTimePart.Month;
						break;
					case "Second":
						dateTimePart = DateTimePart.Second;
						break;
					case "Year":
						dateTimePart = DateTimePart.Year;
						break;
					default:
						flag = false;
						break;
				}
				if (flag)
				{
					this.Visit(expression.Expression);
					BranoMex.DataAbstract.Expressions.WhereExpression whereExpression = this.fValue;
					this.fValue = (BranoMex.DataAbstract.Expressions.WhereExpression)new BranoMex.DataAbstract.Expressions.DateTimePartExpression(whereExpression, dateTimePart);
					return (Expression)expression;
				}
			}
			throw new LinqException("Property {0}.{1} is not supported", new object[2]{ (object)member.DeclaringType.ToString(), (object)member.Name });
		}

		/// <summary>
		/// Comparison methods are tried before string functions. For a static extension the
		/// operands are the first two arguments. For an instance call they are the target and the
		/// first argument, so name.Contains("x") gives BinaryExpression(name, "x", Like).
		/// </summary>
		protected override Expression VisitMethodCall(System.Linq.Expressions.MethodCallExpression expression)
		{
			System.Reflection.MethodInfo method = expression.Method;
			BranoMex.DataAbstract.Expressions.BinaryOperator @operator;
			FunctionKind functionKind1;
			if (DynamicRequestFormatter.TryConvertMethodToBinaryOperator(method,out @operator))
			{
				Expression expression1;
				Expression expression2;
				if (method.IsStatic)
				{
					expression1 = expression.Arguments[0];
					expression2 = expression.Arguments[1];
				}
				else
				{
					expression1 = expression.Object;
					expression2 = expression.Arguments[0];
				}
				this.Visit(expression1);
				BranoMex.DataAbstract.Expressions.WhereExpression whereExpression1 = this.fValue;
				this.Visit(expression2);
				BranoMex.DataAbstract.Expressions.WhereExpression whereExpression2 = this.fValue;
				this.fValue = (BranoMex.DataAbstract.Expressions.WhereExpression)new BranoMex.DataAbstract.Expressions.BinaryExpression(whereExpression1, whereExpression2, @operator);
				return (Expression)expression;
			}
			// Only the call's target is translated; arguments, such as the characters passed to
			// Trim, are not visited.
			if (DynamicRequestFormatter.TryConvertMethodToFunctionKind(method, out functionKind1))
			{
				this.Visit(expression.Object);
				BranoMex.DataAbstract.Expressions.WhereExpression whereExpression = this.fValue;
				this.fValue = (BranoMex.DataAbstract.Expressions.WhereExpression)new BranoMex.DataAbstract.Expressions.FunctionCallExpression(whereExpression, functionKind1);
				return (Expression)expression;
			}
			throw new LinqException("Method {0}.{1} is not supported", new object[2]{ (object)method.DeclaringType.ToString(), (object)method.Name });
		}

		/// <summary>
		/// A named value becomes a query parameter typed from its underlying type, so int? maps the
		/// same as int; the size passed is -1.
		/// </summary>
		protected override Expression VisitNamedValue(NamedValueExpression value)
		{
			System.Type nonNullable = Utilities.GetNonNullable(value.Type);
			this.fValue = (BranoMex.DataAbstract.Expressions.WhereExpression)new BranoMex.DataAbstract.Expressions.ParameterExpression(value.Name, FieldUtils.TypeToDataType(nonNullable, false), -1);
			return (Expression)value;
		}

		/// <summary>
		/// Each column must translate to a ColumnExpression, because visiting any other node
		/// returns a node of another type and the cast gives null. A computed column such as a + 1
		/// therefore throws.
		/// </summary>
		protected override Expression VisitSelect(SelectExpression expression)
		{
			for (int index = 0; index < expression.Columns.Count; ++index)
			{
				ColumnDeclaration column = expression.Columns[index];
				ColumnExpression columnExpression = this.Visit(column.Expression) as ColumnExpression;
				if (columnExpression == null)
					throw new LinqException(column.Expression.ToString() + " not supported");
				this.fFieldNames.Add(columnExpression.Name);
			}
			if (expression.From == null)
				throw new LinqException("No From clause present in the query");
			// The source is visited before Where, so the table name is set even when there is no
			// filter.
			this.VisitSource(expression.From);
			this.fParameters = this.fParameters ?? expression.Parameters;
			// Cleared here because visiting the columns left the last FieldExpression in fValue.
			// Without this, a select with no Where would send that field as the where clause.
			this.fValue = (BranoMex.DataAbstract.Expressions.WhereExpression)null;
			if (expression.Where != null)
				this.Visit(expression.Where);
			// GroupBy and OrderBy are rejected, so only a column list, one table and a filter
			// reach the request.
			if (expression.GroupBy != null && expression.GroupBy.Count > 0)
				throw new LinqException("GroupBy clause is not supported by the current LINQ processor. Check the UseDynamicWhere property of the data adapter");
			if (expression.OrderBy != null && expression.OrderBy.Count > 0)
				throw new LinqException("OrderBy clause is not supported by the current LINQ processor. Check the UseDynamicWhere property of the data adapter");
			return (Expression)expression;
		}

		/// <summary>
		/// Accepts only a source of the node type checked below and reads it as a TableExpression
		/// for its name. Any other source throws.
		/// </summary>
		protected override Expression VisitSource(Expression value)
		{
			if (value.NodeType != (ExpressionType)65535)
				throw new LinqException(value.ToString() + " not supported as a table source by the current LINQ processor. Check the UseDynamicWhere property of the data adapter");
			this.fTableName = (value as TableExpression).Name;
			return value;
		}

		/// <summary>
		/// The operand is translated first and then wrapped. A Convert or ConvertChecked adds no
		/// node and leaves the operand's translation in fValue. It is allowed only when both types
		/// are equal once nullability is removed, so int to int? passes but int to long throws.
		/// </summary>
		protected override Expression VisitUnary(System.Linq.Expressions.UnaryExpression value)
		{
			this.Visit(value.Operand);
			switch (value.NodeType)
			{
				case ExpressionType.Negate:
				case ExpressionType.NegateChecked:
					this.fValue = (BranoMex.DataAbstract.Expressions.WhereExpression)new BranoMex.DataAbstract.Expressions.UnaryExpression(this.fValue, BranoMex.DataAbstract.Expressions.UnaryOperator.Minus);
					break;
				case ExpressionType.Not:
					this.fValue = (BranoMex.DataAbstract.Expressions.WhereExpression)new BranoMex.DataAbstract.Expressions.UnaryExpression(this.fValue, BranoMex.DataAbstract.Expressions.UnaryOperator.Not);
					break;
				case ExpressionType.Convert:
				case ExpressionType.ConvertChecked:
					if (Utilities.GetNonNullable(value.Operand.Type) != Utilities.GetNonNullable(value.Type))
						throw new LinqException("Type casts are not supported");
					break;
				default:
					throw new LinqException(value.NodeType.ToString() + " is not supported as an unary operator");
			}
			return (Expression)value;
		}
	}
}
