/*
 * Translates portable date, string and substring macros into SQL text for several database
 * dialects, with one SqlMacroProcessor subclass per dialect. Each override receives the macro's
 * arguments as a string array, inserts them into the SQL as given, and returns the fragment built
 * by string formatting. No override checks the argument count, so an array that is too short
 * throws IndexOutOfRangeException. AddTime passes its date argument through FormatDateTime, which
 * Firebird overrides to add a typed-literal keyword. Each constructor passes the base a date
 * format, a date-time format, a flag and one more string, and GetNewInstance returns a new
 * instance built the same way.
 */
using System;
using BranoMex.DataAbstract.Utils;
using BranoMex.DataAbstract.Storage;
using System.Linq.Expressions;
using BranoMex.DataAbstract.Schema;

namespace BranoMex.DataAbstract.Server
{
  public class AccessMacroProcessor : SqlMacroProcessor
  {
    protected override string DateTime(string[] parameters)
    {
      return "Now()";
    }

    protected override string Date(string[] parameters)
    {
      return "Date()";
    }

    protected override string Time(string[] parameters)
    {
      return "Time()";
    }

    /// <summary>
    /// The unit in parameters[1] is matched case-insensitively and replaced by an Access interval
    /// code; a unit that is not listed passes through in its original spelling. Example: a date
    /// column d with unit "min" gives DatePart("n", d).
    /// </summary>
    protected override string DatePart(string[] parameters)
    {
      string date = parameters[0];
      string unit = parameters[1];

      switch (unit.ToUpperInvariant())
      {
        case "SEC":
        case "SECOND":
          unit = "s";
          break;
        case "MIN":
        case "MINUTE":
          unit = "n";
          break;
        case "HOUR":
          unit = "h";
          break;
        case "DAY":
          unit = "d";
          break;
        case "WEEK":
          unit = "ww";
          break;
        case "MONTH":
          unit = "m";
          break;
        case "YEAR":
          unit = "yyyy";
          break;
      }

      return string.Format("DatePart(\"{0}\", {1})", unit, date);
    }

    /// <summary>
    /// The parameters are date, amount and unit, in that order. Only the short names SEC and MIN
    /// are recognised here, not SECOND or MINUTE. Any unit that is not listed keeps the initial
    /// "d", so its amount is added as days. Example: amount 3 with unit "week" gives DateAdd("ww",
    /// 3, &lt;formatted date&gt;).
    /// </summary>
    protected override string AddTime(string[] parameters)
    {
      string q = "d";
      string part3 = FormatDateTime(new string[] { parameters[0] });
      switch (parameters[2].ToUpperInvariant())
      {
        case "SEC":
          q = "s";
          break;
        case "MIN":
          q = "n";
          break;
        case "HOUR":
          q = "h";
          break;
        case "DAY":
          q = "d";
          break;
        case "WEEK":
          q = "ww";
          break;
        case "MONTH":
          q = "m";
          break;
        case "YEAR":
          q = "yyyy";
          break;
      }

      return string.Format("DateAdd(\"{0}\", {1}, {2})", q, parameters[1], part3);
    }

    protected override string Length(string[] parameters)
    {
      return string.Format("Len({0})", parameters[0]);
    }

    protected override string LowerCase(string[] parameters)
    {
      return string.Format("LCase({0})", parameters[0]);
    }

    protected override string UpperCase(string[] parameters)
    {
      return string.Format("UCase({0})", parameters[0]);
    }

    /// <summary>
    /// Takes only parameters[0]; any trim-character argument is ignored here, unlike the BOTH,
    /// LEADING and TRAILING forms of the other dialects.
    /// </summary>
    protected override string Trim(string[] parameters)
    {
      return string.Format("Trim({0})", parameters[0]);
    }

    protected override string TrimLeft(string[] parameters)
    {
      return string.Format("LTrim({0})", parameters[0]);
    }

    protected override string TrimRight(string[] parameters)
    {
      return string.Format("RTrim({0})", parameters[0]);
    }

    /// <summary>
    /// Mid takes a start and a length, so parameters[1] and parameters[2] pass through unchanged.
    /// </summary>
    protected override string Copy(string[] parameters)
    {
      return string.Format("Mid({0}, {1}, {2})", parameters[0], parameters[1], parameters[2]);
    }

    /// <summary>
    /// The date-time format includes milliseconds. The fourth base argument is "@", as in
    /// DefaultSqlMacroProcessor, while the DBISAM, ElevateDB, Firebird and Interbase processors
    /// pass string.Empty.
    /// </summary>
    public AccessMacroProcessor()
      : base("yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss.fff", false, "@")
    {
    }

    /// <summary>
    /// Returns a new processor built by the parameterless constructor, so it carries the same
    /// formats and options as this dialect's default.
    /// </summary>
    public override SqlMacroProcessor GetNewInstance()
    {
      return new AccessMacroProcessor();
    }
  }

  public class DBISAMMacroProcessor : SqlMacroProcessor
  {
    protected override string DateTime(string[] parameters)
    {
      return "CURRENT_TIMESTAMP";
    }

    protected override string Date(string[] parameters)
    {
      return "CURRENT_DATE";
    }

    protected override string Time(string[] parameters)
    {
      return "CURRENT_TIME";
    }

    /// <summary>
    /// Units are matched the same way as in the Access version, but the result is the SQL keyword,
    /// so "sec" and "second" both give SECOND. The output uses the comma form EXTRACT(unit, date).
    /// </summary>
    protected override string DatePart(string[] parameters)
    {
      string date = parameters[0];
      string unit = parameters[1];

      switch (unit.ToUpperInvariant())
      {
        case "SEC":
        case "SECOND":
          unit = "SECOND";
          break;
        case "MIN":
        case "MINUTE":
          unit = "MINUTE";
          break;
        case "HOUR":
          unit = "HOUR";
          break;
        case "DAY":
          unit = "DAY";
          break;
        case "WEEK":
          unit = "WEEK";
          break;
        case "MONTH":
          unit = "MONTH";
          break;
        case "YEAR":
          unit = "YEAR";
          break;
      }
      return string.Format("EXTRACT({0}, {1})", unit, date);
    }

    /// <summary>
    /// The parameters are date, amount and unit. The amount is concatenated with the scale suffix
    /// inside parentheses. Example: amount 2 with unit "hour" gives (&lt;formatted
    /// date&gt;+(2*3600000)), and an unlisted unit gives (&lt;formatted date&gt;+(2)).
    /// </summary>
    protected override string AddTime(string[] parameters)
    {
      var part1 = FormatDateTime(new string[] { parameters[0] });
      var part2 = parameters[1];
      string part3 = "";
      // Adds a bare number to the date, so each unit is scaled to what that number means:
      // milliseconds for every unit.
      switch (parameters[2].ToUpperInvariant())
      {
        case "SEC":
          part3 = "*1000";
          break;
        case "MIN":
          part3 = "*60000";
          break;
        case "HOUR":
          part3 = "*3600000";
          break;
        // One day is 86,400,000 ms; unit strings not listed are left unscaled.
        case "DAY":
          part3 = "*86400000";
          break;
        case "WEEK":
          part3 = "*604800000";
          break;
        // Month is fixed at 30 days (30 × 86,400,000) and year at 365 days, so calendar month and
        // year lengths are not followed.
        case "MONTH":
          part3 = "*2592000000";
          break;
        case "YEAR":
          part3 = "*31536000000";
          break;
      }
      return string.Format("({0}+({1}{2}))", part1, part2, part3);
    }

    protected override string Length(string[] parameters)
    {
      return string.Format("LENGTH({0})", parameters[0]);
    }

    protected override string LowerCase(string[] parameters)
    {
      return string.Format("LOWER({0})", parameters[0]);
    }

    protected override string UpperCase(string[] parameters)
    {
      return string.Format("UPPER({0})", parameters[0]);
    }

    /// <summary>
    /// The trim character comes from the base GetTrimChar over the whole parameter array;
    /// parameters[0] is the string being trimmed.
    /// </summary>
    protected override string Trim(string[] parameters)
    {
      return string.Format("TRIM(BOTH {1} FROM {0})", parameters[0], GetTrimChar(parameters));
    }

    protected override string TrimLeft(string[] parameters)
    {
      return string.Format("TRIM(LEADING {1} FROM {0})", parameters[0], GetTrimChar(parameters));
    }

    protected override string TrimRight(string[] parameters)
    {
      return string.Format("TRIM(TRAILING {1} FROM {0})", parameters[0], GetTrimChar(parameters));
    }

    /// <summary>
    /// Standard SUBSTRING syntax, with parameters[1] as the start position and parameters[2] as the
    /// length.
    /// </summary>
    protected override string Copy(string[] parameters)
    {
      return string.Format("SUBSTRING({0} FROM {1} FOR {2})", parameters[0], parameters[1], parameters[2]);
    }

    public DBISAMMacroProcessor()
      : base("yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss.fff", false, string.Empty)
    {
    }

    public override SqlMacroProcessor GetNewInstance()
    {
      return new DBISAMMacroProcessor();
    }
  }

  public class DefaultSqlMacroProcessor : SqlMacroProcessor
  {
    protected override string DateTime(string[] parameters)
    {
      return "????";
    }

    protected override string DatePart(string[] parameters)
    {
      return "????";
    }

    protected override string AddTime(string[] parameters)
    {
      return "????";
    }

    protected override string Length(string[] parameters)
    {
      return "????";
    }

    protected override string LowerCase(string[] parameters)
    {
      return "????";
    }

    protected override string UpperCase(string[] parameters)
    {
      return "????";
    }

    protected override string Trim(string[] parameters)
    {
      return "????";
    }

    protected override string TrimLeft(string[] parameters)
    {
      return "????";
    }

    protected override string TrimRight(string[] parameters)
    {
      return "????";
    }

    protected override string Copy(string[] parameters)
    {
      return "????";
    }

    public DefaultSqlMacroProcessor()
      : base("yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss.fff", false, "@")
    {
    }

    public override SqlMacroProcessor GetNewInstance()
    {
      return new DefaultSqlMacroProcessor();
    }
  }

  public class ElevateDBMacroProcessor : SqlMacroProcessor
  {
    protected override string DateTime(string[] parameters)
    {
      return string.Format("CURRENT_TIMESTAMP()");
    }

    protected override string Date(string[] parameters)
    {
      return string.Format("CURRENT_DATE()");
    }

    protected override string Time(string[] parameters)
    {
      return string.Format("CURRENT_TIME()");
    }

    /// <summary>
    /// Uses the same unit mapping and the same comma form of EXTRACT as the DBISAM version.
    /// </summary>
    protected override string DatePart(string[] parameters)
    {
      string date = parameters[0];
      string unit = parameters[1];

      switch (unit.ToUpperInvariant())
      {
        case "SEC":
        case "SECOND":
          unit = "SECOND";
          break;
        case "MIN":
        case "MINUTE":
          unit = "MINUTE";
          break;
        case "HOUR":
          unit = "HOUR";
          break;
        case "DAY":
          unit = "DAY";
          break;
        case "WEEK":
          unit = "WEEK";
          break;
        case "MONTH":
          unit = "MONTH";
          break;
        case "YEAR":
          unit = "YEAR";
          break;
      }
      return string.Format("EXTRACT({0}, {1})", unit, date);
    }

    /// <summary>
    /// part3 starts as the upper-cased unit, so HOUR, DAY, MONTH, YEAR and any unlisted unit reach
    /// the INTERVAL keyword unchanged. Only SEC, MIN and WEEK are rewritten. Example: amount 5 with
    /// unit "sec" gives (&lt;date&gt;+INTERVAL '5' SECOND). A column c with unit "week" first
    /// becomes (c)*7 and then ((c)*7)*INTERVAL '1' DAY.
    /// </summary>
    protected override string AddTime(string[] parameters)
    {
      var part1 = FormatDateTime(new string[] { parameters[0] });
      var part2 = parameters[1];
      var part3 = parameters[2].ToUpperInvariant();
      switch (parameters[2].ToUpperInvariant())
      {
        case "SEC":
          part3 = "SECOND";
          break;
        case "MIN":
          part3 = "MINUTE";
          break;
        case "HOUR":
          break;
        case "DAY":
          break;
        case "WEEK":
          part3 = "DAY";
          // Weeks become days; for example, 3 weeks gives INTERVAL '21' DAY. A column or
          // expression amount is multiplied by 7 as given.
          part2 = int.TryParse(part2, out var weeks) ? (weeks * 7).ToString() : "(" + part2 + ")*7";
          break;
        case "MONTH":
          break;
        case "YEAR":
          break;
      }
      // An integer amount is written into the interval literal; a column or expression
      // multiplies a one-unit interval.
      return string.Format(int.TryParse(part2, out _) ? "({0}+INTERVAL '{1}' {2})" : "({0}+({1})*INTERVAL '1' {2})", part1, part2, part3);
    }

    protected override string Length(string[] parameters)
    {
      return string.Format("LENGTH({0})", parameters[0]);
    }

    protected override string LowerCase(string[] parameters)
    {
      return string.Format("LOWER({0})", parameters[0]);
    }

    protected override string UpperCase(string[] parameters)
    {
      return string.Format("UPPER({0})", parameters[0]);
    }

    protected override string Trim(string[] parameters)
    {
      return string.Format("TRIM(BOTH {1} FROM {0})", parameters[0], GetTrimChar(parameters));
    }

    protected override string TrimLeft(string[] parameters)
    {
      return string.Format("TRIM(LEADING {1} FROM {0})", parameters[0], GetTrimChar(parameters));
    }

    protected override string TrimRight(string[] parameters)
    {
      return string.Format("TRIM(TRAILING {1} FROM {0})", parameters[0], GetTrimChar(parameters));
    }

    protected override string Copy(string[] parameters)
    {
      // ElevateDB form with a comma before the start and FOR before the length.
      return string.Format("SUBSTRING({0}, {1} FOR {2})", parameters[0], parameters[1], parameters[2]);
    }

    /// <summary>
    /// The date-time format here has no milliseconds, unlike the Access and DBISAM formats.
    /// </summary>
    public ElevateDBMacroProcessor()
      : base("yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss", false, string.Empty)
    {
    }

    public override SqlMacroProcessor GetNewInstance()
    {
      return new ElevateDBMacroProcessor();
    }
  }

  public class FirebirdMacroProcessor : SqlMacroProcessor
  {
    /// <summary>
    /// Prefixes the base date-time literal with the TIMESTAMP keyword so Firebird reads it as a
    /// typed literal. AddTime calls this only for arguments that begin with a quote.
    /// </summary>
    protected override string FormatDateTime(string[] parameters)
    {
      return string.Format("TIMESTAMP {0}", base.FormatDateTime(parameters));
    }

    /// <summary>
    /// Prefixes the base date literal with the DATE keyword in the same way.
    /// </summary>
    protected override string FormatDate(string[] parameters)
    {
      return string.Format("DATE {0}", base.FormatDate(parameters));
    }

    /// <summary>
    /// Firebird's 'NOW' string, cast to each type, stands for the current moment; Date and Time use
    /// the same form.
    /// </summary>
    protected override string DateTime(string[] parameters)
    {
      return "TIMESTAMP 'NOW'";
    }

    protected override string Date(string[] parameters)
    {
      return "DATE 'NOW'";
    }

    protected override string Time(string[] parameters)
    {
      return "TIME 'NOW'";
    }

    /// <summary>
    /// Units are mapped as in the DBISAM version, but Firebird needs the FROM form, for example
    /// EXTRACT(MINUTE FROM d).
    /// </summary>
    protected override string DatePart(string[] parameters)
    {
      string date = parameters[0],
             unit = parameters[1];
      switch (unit.ToUpperInvariant())
      {
        case "SEC":
        case "SECOND":
          unit = "SECOND";
          break;
        case "MIN":
        case "MINUTE":
          unit = "MINUTE";
          break;
        case "HOUR":
          unit = "HOUR";
          break;
        case "DAY":
          unit = "DAY"; 
          break;
        case "WEEK":
          unit = "WEEK";
          break;
        case "MONTH":
          unit = "MONTH";
          break;
        case "YEAR":
          unit = "YEAR"; 
          break;
      }
      return string.Format("EXTRACT({0} FROM {1})", unit, date);
    }

    /// <summary>
    /// The parameters are date, amount and unit. HOUR, DAY, MONTH, YEAR and any unlisted unit pass
    /// through upper-cased. Example: amount 2 with unit "min" on column c gives DATEADD(2 MINUTE TO
    /// c).
    /// </summary>
    protected override string AddTime(string[] parameters)
    {
      string amount = parameters[1],
             unit = parameters[2].ToUpperInvariant();

      // A quoted date literal becomes a TIMESTAMP literal; a column or date expression is used as given.
      var part1 = parameters[0].StartsWith("'") ? FormatDateTime(new string[] { parameters[0] }) : parameters[0];

      switch (unit)
      {
        case "SEC":
          unit = "SECOND";
          break;
        case "MIN":
          unit = "MINUTE";
          break;
        case "WEEK":
          unit = "DAY";
          // Weeks become days by appending "*7" to the amount, so 3 weeks gives
          // DATEADD(3*7 DAY TO ...); a column or expression is bracketed first.
          amount = int.TryParse(amount, out _) ? amount + "*7" : "(" + amount + ")*7";
          break;
      }

      return string.Format("DATEADD({0} {1} TO {2})", amount, unit, part1);
    }

    /// <summary>
    /// CHAR_LENGTH counts characters.
    /// </summary>
    protected override string Length(string[] parameters)
    {
      return string.Format("CHAR_LENGTH({0})", parameters[0]);
    }

    protected override string LowerCase(string[] parameters)
    {
      return string.Format("LOWER({0})", parameters[0]);
    }

    protected override string UpperCase(string[] parameters)
    {
      return string.Format("UPPER({0})", parameters[0]);
    }

    protected override string Trim(string[] parameters)
    {
      return string.Format("TRIM(BOTH {1} FROM {0})", parameters[0], GetTrimChar(parameters));
    }

    protected override string TrimLeft(string[] parameters)
    {
      return string.Format("TRIM(LEADING {1} FROM {0})", parameters[0], GetTrimChar(parameters));
    }

    protected override string TrimRight(string[] parameters)
    {
      return string.Format("TRIM(TRAILING {1} FROM {0})", parameters[0], GetTrimChar(parameters));
    }

    protected override string Copy(string[] parameters)
    {
      return string.Format("SUBSTRING({0} FROM {1} FOR {2})", parameters[0], parameters[1], parameters[2]);
    }

    /// <summary>
    /// The date-time format has no milliseconds, which matches the literals that FormatDateTime
    /// wraps in TIMESTAMP.
    /// </summary>
    public FirebirdMacroProcessor()
      : base("yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss", false, string.Empty)
    {
    }

    public override SqlMacroProcessor GetNewInstance()
    {
      return new FirebirdMacroProcessor();
    }
  }

  public class InterbaseMacroProcessor : SqlMacroProcessor
  {
    /// <summary>
    /// Each current value is read through a subquery on rdb$database, the single-row system table,
    /// so the macro expands to a scalar expression.
    /// </summary>
    protected override string DateTime(string[] parameters)
    {
      return "(select current_timestamp from rdb$database)";
    }

    protected override string Date(string[] parameters)
    {
      return "(select current_date from rdb$database)";
    }

    protected override string Time(string[] parameters)
    {
      return "(select current_time from rdb$database)";
    }

    protected override string DatePart(string[] parameters)
    {
      return "????";
    }

    protected override string AddTime(string[] parameters)
    {
      return "????";
    }

    protected override string Length(string[] parameters)
    {
      return string.Format("strlen({0})", parameters[0]);
    }

    protected override string LowerCase(string[] parameters)
    {
      return string.Format("lower({0})", parameters[0]);
    }

    protected override string UpperCase(string[] parameters)
    {
      return string.Format("upper({0})", parameters[0]);
    }

    /// <summary>
    /// The trim forms here, like Access, take only parameters[0] and ignore any trim-character
    /// argument.
    /// </summary>
    protected override string Trim(string[] parameters)
    {
      return string.Format("trim({0})", parameters[0]);
    }

    protected override string TrimLeft(string[] parameters)
    {
      return string.Format("ltrim({0})", parameters[0]);
    }

    protected override string TrimRight(string[] parameters)
    {
      return string.Format("rtrim({0})", parameters[0]);
    }
    /// <summary>
    /// The third argument is built as an end position from start plus length minus one. Example:
    /// start 3 and length 4 give substr(s, 3, 3 + 4 - 1), which ends at position 6.
    /// </summary>
    protected override string Copy(string[] parameters)
    {
      return string.Format("substr({0}, {1}, {1} + {2} - 1)", parameters[0], parameters[1], parameters[2]);
    }

    public InterbaseMacroProcessor()
      : base("yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss", false, string.Empty)
    {
    }

    public override SqlMacroProcessor GetNewInstance()
    {
      return new InterbaseMacroProcessor();
    }
  }
}
