/*
 * Turns OData filter nodes into SQL WHERE text appended to a shared StringBuilder. Unary nodes
 * wrap their operand's text, value nodes emit literals, and parameter nodes refuse to produce SQL.
 */
using System;
using System.Text;
using BranoMex.DataAbstract.Schema;

namespace BranoMex.DataAbstract.Server
{
	#region ODataSqlParameter
	internal class ODataSqlParameter : ODataField
	{
		public override ODataFilterKind Kind { get { return ODataFilterKind.Parameter; } }
		public override void GenerateSQLWhere(SchemaDataTable schema, StringBuilder sb)
		{
			// Parameter nodes have no SQL form here, so any call throws an ODataException naming
			// the field.
			throw new ODataException("SQL statement cannot be generated for parameter " + this.Field);
		}
	}
	#endregion

	#region ODataUnary
	internal class ODataUnary : ODataFilter
	{
		private readonly ODataUnaryOperator fOperator;
		private readonly ODataFilter fValue;
		public ODataUnary(ODataFilter value, ODataUnaryOperator op)
		{
			fValue = value;
			fOperator = op;
		}

		public ODataUnaryOperator Operator
		{
			get { return this.fOperator; }
		}

		public ODataFilter Value
		{
			get { return this.fValue; }
		}

		public override ODataFilterKind Kind
		{
			get { return ODataFilterKind.Unary; }
		}

		public override string ToString()
		{
			return this.fOperator.ToString() + " " + fValue?.ToString();
		}

		public override void GenerateSQLWhere(SchemaDataTable schema, StringBuilder sb)
		{
			// The operand's SQL is wrapped as NOT (...); the stored operator is used only by
			// ToString.
			sb.Append(" NOT (");
			fValue?.GenerateSQLWhere(schema, sb);
			sb.Append(')');
		}
	}
	#endregion

	#region ODataValue

	internal class ODataValue : ODataFilter
	{
		private readonly object fValue;

		public ODataValue(object value)
		{
			this.fValue = value;
		}

		public object Value
		{
			get { return this.fValue; }
		}

		public override ODataFilterKind Kind
		{
			get { return ODataFilterKind.Value; }
		}

		public override string ToString()
		{
			if (this.fValue == null)
				return "nil";
			string res = this.fValue.ToString() ?? "";
			// Embedded single quotes are doubled, so O'Brien becomes 'O''Brien'.
			res = "'" + res.Replace("'", "''") + "'";
			return res;
		}

		/// <summary>
		/// Returns the raw value text without quotes, for use as a parameter value; doubles use the
		/// invariant culture and null stays null.
		/// </summary>
		public string ToParameterString()
		{
			if (this.fValue == null)
				return null;
			if (this.fValue is double)
				return ((double)this.fValue).ToString(System.Globalization.NumberFormatInfo.InvariantInfo);
			return this.fValue.ToString();
		}

		public override void GenerateSQLWhere(SchemaDataTable aSchema, StringBuilder sb)
		{
			// Null becomes NULL, a double becomes invariant text such as 2.5, int and long are
			// written unquoted, and anything else becomes a quoted string with its single quotes
			// doubled.
			if (this.fValue == null)
				sb.Append("NULL");
			else if (this.fValue is double)
				sb.Append(((double)this.fValue).ToString(System.Globalization.NumberFormatInfo.InvariantInfo));
			else if ((this.fValue is long) || (this.fValue is int))
				sb.Append(this.fValue);
			else
				sb.Append("'" + "" + this.fValue.ToString().Replace("'", "''") + "'");

		}
	}
	#endregion
}
