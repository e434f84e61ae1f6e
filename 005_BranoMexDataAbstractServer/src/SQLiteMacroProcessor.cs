/*
 * Translates the shared macros into SQLite SQL. The current moment comes from DATETIME, DATE and
 * TIME with 'now', date parts and formatting come from strftime, and date arithmetic uses DATETIME
 * modifiers. Parameters are raw SQL fragments inserted as given, so both column names and quoted
 * literals work.
 */
namespace BranoMex.DataAbstract.Server
{
	using System;
	using System.Globalization;

	public class SQLiteMacroProcessor : SqlMacroProcessor
	{
		#region protected-methods

		protected override String DateTime(params String[] parameters)
		{
			return "DATETIME('now')";
		}

		protected override String Date(params String[] parameters)
		{
			return "DATE('now')";
		}

		protected override String Time(params String[] parameters)
		{
			return "TIME('now')";
		}

		/// <summary>
		/// Maps a unit name in any letter case to its strftime code, then casts strftime's text
		/// result to an integer. For example, DatePart(OrderDate, month) gives CAST(strftime('%m',
		/// OrderDate) AS INTEGER). An unlisted unit is used as the format string unchanged.
		/// </summary>
		protected override String DatePart(params String[] parameters)
		{
			var expr = parameters[0];
			var part = parameters[1];

			switch (part.ToUpperInvariant())
			{
				case "SEC":
				case "SECOND": part = "%S"; break;
				case "MIN":
				case "MINUTE": part = "%M"; break;
				case "HOUR": part = "%H"; break;
				case "DAY": part = "%d"; break;
				case "WEEK": part = "%W"; break;
				case "MONTH": part = "%m"; break;
				case "YEAR": part = "%Y"; break;
			}

			                 return String.Format("CAST(strftime('{0}', {1}) AS INTEGER)", part, expr);
		}

		protected override String AddTime(params String[] parameters)
		{
			// Parameters are the date expression, the count and the unit. A unit other than week
			// is only upper-cased, so AddTime(d, 3, day) gives DATETIME(d, '3 DAY').
			var number = parameters[0];
			var count = parameters[1];
			var period = parameters[2].ToUpperInvariant();

			// DATETIME has no week modifier, so weeks are converted to days: AddTime(d, 2, 'week')
			// gives DATETIME(d, '14 DAY'). A column or expression count is multiplied by 7 as given.
			if (period == "WEEK")
			{
				period = "DAY";
				// The converted count decides which format is used below. Two weeks becomes the
				// integer 14, but a column n becomes (n)*7, which gives DATETIME(d, ((n)*7) || '
				// DAY').
				count = Int32.TryParse(count, out var weeks) ? (weeks * 7).ToString(CultureInfo.InvariantCulture) : "(" + count + ")*7";
			}

			// An integer count is written into the modifier text; a column or expression is joined
			// to the unit.
			return String.Format(Int32.TryParse(count, out _) ? "DATETIME({0}, '{1} {2}')" : "DATETIME({0}, ({1}) || ' {2}')", number, count, period);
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
		/// GetTrimChar supplies a quoted space unless exactly two parameters are given, so
		/// Trim(name) gives TRIM(name, ' ').
		/// </summary>
		protected override String Trim(params String[] parameters)
		{
			return String.Format("TRIM({0}, {1})", parameters[0], GetTrimChar(parameters));
		}

		protected override String TrimLeft(params String[] parameters)
		{
			return String.Format("LTRIM({0}, {1})", parameters[0], GetTrimChar(parameters));
		}

		protected override String TrimRight(params String[] parameters)
		{
			return String.Format("RTRIM({0}, {1})", parameters[0], GetTrimChar(parameters));
		}

		protected override String Copy(params String[] parameters)
		{
			return String.Format("SUBSTR({0}, {1}, {2})", parameters[0], parameters[1], parameters[2]);
		}

		protected override string FormatDate(params string[] parameters)
		{
			// The argument is passed through as an expression: 'abc' becomes strftime(..., 'abc').
			return String.Format("strftime('%Y-%m-%d', {0})", parameters[0]);
		}

		protected override string FormatDateTime(params string[] parameters)
		{
			// The argument is formatted to the second.
			return String.Format("strftime('%Y-%m-%d %H:%M:%S', {0})", parameters[0]);
		}

		#endregion

		#region public members

		/// <summary>
		/// The formats and the single-quote setting go to the base class, whose FormatDate and
		/// FormatDateTime are overridden here.
		/// </summary>
		public SQLiteMacroProcessor() : base("YYYY-MM-DD", "YYYY-MM-DD HH24:MI:SS", false, "")
		{
		}
		public override SqlMacroProcessor GetNewInstance()
		{
			return new SQLiteMacroProcessor();
		}
		#endregion
	}
}
