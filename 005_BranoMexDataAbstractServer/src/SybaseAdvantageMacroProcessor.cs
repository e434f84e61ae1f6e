/*
 * Translates the shared macros into Advantage SQL. GETDATE, CURRENT_DATE and CURRENT_TIME give the
 * current moment, DATEPART and DATEADD handle date arithmetic, and DATEFORMAT produces date text.
 * Parameters are inserted as raw SQL fragments. Unlike the SQLite dialect, the trim macros here
 * ignore any trim character.
 */
namespace BranoMex.DataAbstract.Server
{
	using System;

	public class SybaseAdvantageMacroProcessor : SqlMacroProcessor
	{
		#region protected-methods

		protected override String DateTime(params String[] parameters)
		{
			return "GETDATE()";
		}

		protected override String Date(params String[] parameters)
		{
			return "CURRENT_DATE()";
		}

		protected override String Time(params String[] parameters)
		{
			return "CURRENT_TIME()";
		}

		/// <summary>
		/// Upper-cases the unit and expands the abbreviations SEC and MIN, so DatePart(col, sec)
		/// gives DATEPART(SECOND, col). An unlisted unit is inserted as given.
		/// </summary>
		protected override String DatePart(params String[] parameters)
		{
			var expr = parameters[0];
			var part = parameters[1];

			switch (part.ToUpperInvariant())
			{
				case "SEC":
				case "SECOND": part = "SECOND"; break;
				case "MIN":
				case "MINUTE": part = "MINUTE"; break;
				case "HOUR": part = "HOUR"; break;
				case "DAY": part = "DAY"; break;
				case "WEEK": part = "WEEK"; break;
				case "MONTH": part = "MONTH"; break;
				case "YEAR": part = "YEAR"; break;
			}

			return String.Format("DATEPART({0}, {1})", part, expr);
		}

		/// <summary>
		/// Reorders the parameters (date, count, unit) into DATEADD(unit, count, date). Only MIN
		/// and SEC are expanded, and any other unit is inserted unchanged. For example, AddTime(d,
		/// 5, min) gives DATEADD(MINUTE, 5, d), and AddTime(d, 2, day) gives DATEADD(day, 2, d).
		/// </summary>
		protected override String AddTime(params String[] parameters)
		{
			if (String.Equals(parameters[2], "MIN", StringComparison.OrdinalIgnoreCase))
				return String.Format("DATEADD(MINUTE, {0}, {1})", parameters[1], parameters[0]);
			else if (String.Equals(parameters[2], "SEC", StringComparison.OrdinalIgnoreCase))
				return String.Format("DATEADD(SECOND, {0}, {1})", parameters[1], parameters[0]);
			else
				return String.Format("DATEADD({0}, {1}, {2})", parameters[2], parameters[1], parameters[0]);
		}

		protected override String Length(params String[] parameters)
		{
			return String.Format("LENGTH({0})", parameters[0]);
		}

		protected override String LowerCase(params String[] parameters)
		{
			return String.Format("LOWER({0})", parameters[0]);
		}

		protected override String UpperCase(params String[] parameters)
		{
			return String.Format("UPPER({0})", parameters[0]);
		}

		/// <summary>
		/// Only the first parameter is read, so a trim character passed as a second parameter is
		/// dropped.
		/// </summary>
		protected override String Trim(params String[] parameters)
		{
			return String.Format("TRIM({0})", parameters[0]);
		}

		protected override String TrimLeft(params String[] parameters)
		{
			return String.Format("LTRIM({0})", parameters[0]);
		}

		protected override String TrimRight(params String[] parameters)
		{
			return String.Format("RTRIM({0})", parameters[0]);
		}

		protected override String Copy(params String[] parameters)
		{
			// The parameters are the string, the start and the length, in that order.
			return String.Format("SUBSTR({0}, {1}, {2})", parameters[0], parameters[1], parameters[2]);
		}

		protected override string FormatDate(params string[] parameters)
		{
			// The argument is passed through as an expression: a column stays a column.
			return String.Format("DATEFORMAT({0}, '%Y-%m-%d')", parameters[0]);
		}

		protected override string FormatDateTime(params string[] parameters)
		{
			// Passes the expression through in the same way as FormatDate, with a date and time
			// pattern.
			return String.Format("DATEFORMAT({0}, '%Y-%m-%d %H:%i:%s')", parameters[0]);
		}
		#endregion

		#region public members

		/// <summary>
		/// The base class formats and single-quote setting apply only to the base date formatting
		/// methods, which this class overrides.
		/// </summary>
		public SybaseAdvantageMacroProcessor() : base("YYYY-MM-DD", "YYYY-MM-DD HH24:MI:SS", false, "")
		{
		}
		public override SqlMacroProcessor GetNewInstance()
		{
			return new SybaseAdvantageMacroProcessor();
		}
		#endregion
	}
}
