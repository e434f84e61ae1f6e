/*
 * Translates the macro set into Oracle SQL. Current values come from SYSDATE, with TRUNC cutting
 * Date to midnight. Date parts use EXTRACT, except weeks, which are read through TO_CHAR. AddTime
 * relies on Oracle date arithmetic counting in days: it adds fractions of a day for smaller units
 * and uses ADD_MONTHS for months and years. FormatDate and FormatDateTime wrap their argument in
 * TO_DATE with MM/DD/YYYY masks.
 */
namespace BranoMex.DataAbstract.Server
{
    using System;

    public class OracleMacroProcessor : SqlMacroProcessor
    {
        public OracleMacroProcessor()
            : base("MM/DD/YYYY", "MM/DD/YYYY HH24:MI:SS",false, string.Empty)
        {
        }

        protected override string DateTime(string[] parameters)
        {
            return "SYSDATE";
        }

        protected override string Date(string[] parameters)
        {
            // TRUNC without a format drops the time and leaves midnight of today.
            return "TRUNC(SYSDATE)";
        }

        protected override string Time(string[] parameters)
        {
            // Returns the full SYSDATE, with the date included.
            return "SYSDATE";
        }

        protected override string DatePart(string[] parameters)
        {
            var dateTime = parameters[0];
            var part = parameters[1];
            // The match ignores case. SEC and MIN are expanded, and an unrecognised part reaches
            // EXTRACT as written.
            switch (part.ToUpperInvariant())
            {
                case "SEC":
                case "SECOND":
                    part = "SECOND";
                    break;
                case "MIN":
                case "MINUTE":
                    part = "MINUTE";
                    break;
                case "HOUR":
                    part = "HOUR";
                    break;
                case "DAY":
                    part = "DAY";
                    break;
                case "WEEK":
                    // 'WW' gives the week of the year as text, which TO_NUMBER turns into a
                    // number.
                    return string.Format("TO_NUMBER(TO_CHAR({0}, 'WW'))", dateTime);
                case "MONTH":
                    part = "MONTH";
                    break;
                case "YEAR":
                    part = "YEAR";
                    break;
            }

            return string.Format("EXTRACT({0} FROM {1})", part, dateTime);
        }

        protected override string AddTime(string[] parameters)
        {
            // A quoted date literal is converted to a date; a column or date expression is used as given.
            var dateTime = parameters[0].StartsWith("'") ? this.FormatDateTime(new[] {parameters[0]}) : parameters[0];
            var incremental = parameters[1];
            var offSet = string.Empty;
            // Amounts count in days, so smaller units divide: (d, 30, min) gives (d+(30/1440)),
            // that is 30 of the 1440 minutes in a day, and a week multiplies by 7. Any unit not
            // listed keeps an empty offset and is added as days.
            switch (parameters[2].ToUpperInvariant())
            {
                case "SEC":
                    offSet = "/86400";
                    break;
                case "MIN":
                    offSet = "/1440";
                    break;
                case "HOUR":
                    offSet = "/24";
                    break;
                case "DAY":
                    break;
                case "WEEK":
                    offSet = "*7";
                    break;
                case "MONTH":
                    // Months use ADD_MONTHS, e.g. (d, 3, month) gives ADD_MONTHS(d,3).
                    return string.Format("ADD_MONTHS({0},{1})", dateTime, incremental);
                case "YEAR":
                    // A year counts as twelve months: (d, 2, year) gives ADD_MONTHS(d,2*12).
                    return string.Format("ADD_MONTHS({0},{1}*12)", dateTime, incremental);
            }

            // For days the offset is empty, e.g. (d, 2, day) gives (d+(2)).
            return string.Format("({0}+({1}{2}))", dateTime, incremental, offSet);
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
            // BOTH, LEADING and TRAILING select the side to trim, and GetTrimChar supplies the
            // character expression.
            return string.Format("TRIM(BOTH {1} FROM {0})", parameters[0],GetTrimChar(parameters));
        }

        protected override string TrimLeft(string[] parameters)
        {
            return string.Format("TRIM(LEADING {1} FROM {0})", parameters[0],GetTrimChar(parameters));
        }

        protected override string TrimRight(string[] parameters)
        {
            return string.Format("TRIM(TRAILING {1} FROM {0})", parameters[0],GetTrimChar(parameters));
        }

        protected override string Copy(string[] parameters)
        {
            // SUBSTR takes the start and length as given.
            return string.Format("SUBSTR({0}, {1}, {2})", parameters[0], parameters[1], parameters[2]);
        }
        
        protected override string FormatDate(string[] parameters)
        {
            // The argument is passed through as an expression: a column stays a column.
            return string.Format("TO_DATE({0}, 'MM/DD/YYYY')", parameters[0]);
        }

        protected override string FormatDateTime(string[] parameters)
        {
            // The time mask uses MI for minutes, as in the constructor's datetime
            // format.
            return string.Format("TO_DATE({0}, 'MM/DD/YYYY HH24:MI:SS')", parameters[0]);
        }

        public override SqlMacroProcessor GetNewInstance()
        {
            return new OracleMacroProcessor();
        }
    }
}
