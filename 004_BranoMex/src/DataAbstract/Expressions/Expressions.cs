/*
 * Enumerations that describe the nodes of a where-expression tree. WhereKind tags the shape of
 * each node, and the operator, function and date-part enums choose what a binary, unary,
 * function-call or date-part node does.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using BranoMex.DataAbstract.Utils;
using BranoMex.DataAbstract.Server;
using BranoMex.DataAbstract.Schema;
using System.Xml.Serialization;
using BranoMex.DataAbstract.Expressions;
using BranoMex.DataAbstract.Linq;
using BranoMex.SDK;
using BranoMex.DataAbstract;
using BranoMex.DataAbstract.Mapping;
using BranoMex.DataAbstract.Collections;

namespace BranoMex.DataAbstract.Expressions
{
	/// <summary>
	/// Member values come from their position (And is 0, Divide is 14, Concat is 18), so inserting
	/// a member anywhere but the end renumbers every member after it.
	/// </summary>
	public enum BinaryOperator
	{
		And,
		Or,
		Xor,
		Less,
		LessOrEqual,
		Greater,
		GreaterOrEqual,
		NotEqual,
		Equal,
		Like,
		In,
		Addition,
		Subtraction,
		Multiply,
		Divide,
		NotIn,
		NotLike,
		Modulo,
		Concat
	}

	public enum DateTimePart
	{
		Year,
		Month,
		Week,
		Day,
		Hour,
		Minute,
		Second
	}

	public enum FunctionKind
	{
		Trim,
		TrimLeft,
		TrimRight,
		Length,
		UpperCase,
		LowerCase
	}

	public enum UnaryOperator
	{
		Not,
		Minus
	}

	public enum WhereKind
	{
		Binary,
		Unary,
		List,
		Parameter,
		Constant,
		Field,
		Null,
		Macro,
		Between,
		DateTimeNow,
		DateTimeToday,
		DateTimePart,
		FunctionCall
	}
}
