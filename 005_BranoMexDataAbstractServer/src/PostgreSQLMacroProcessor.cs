/*
 * Translates the macro set into PostgreSQL expressions. Current values use current_timestamp,
 * current_date and current_time, and date parts become lowercase EXTRACT fields. AddTime adds
 * either an interval literal or a one-unit interval scaled by the amount. FormatDate and
 * FormatDateTime pass the base formatting result to to_date and to_timestamp, using masks in the
 * same field order as the patterns given to the base constructor.
 */
namespace BranoMex.DataAbstract.Server
{
    using System;

    public class PostgreSQLMacroProcessor : SqlMacroProcessor
    {
        public PostgreSQLMacroProcessor()
            : base("yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss",false, ":")
        {
        }

        protected override string DateTime(string[] parameters)
        {
            return "current_timestamp";
        }

        protected override string Date(string[] parameters)
        {
            return "current_date";
        }

        protected override string Time(string[] parameters)
        {
            return "current_time";
        }

        protected override string DatePart(string[] parameters)
        {
            var dateTime = parameters[0];
            var part = parameters[1];
            // The match ignores case. Both abbreviations and full names map to lowercase field
            // names, e.g. (d, MIN) gives EXTRACT(minute FROM d). An unrecognised part is passed
            // through as written.
            switch (part.ToUpperInvariant())
            {
                case "SEC":
                case "SECOND":
                    part = "second";
                    break;
                case "MIN":
                case "MINUTE":
                    part = "minute";
                    break;
                case "HOUR":
                    part = "hour";
                    break;
                case "DAY":
                    part = "day";
                    break;
                case "WEEK":
                    part = "week";
                    break;
                case "MONTH":
                    part = "month";
                    break;
                case "YEAR":
                    part = "year";
                    break;
            }

            return string.Format("EXTRACT({0} FROM {1})", part, dateTime);
        }

        protected override string AddTime(string[] parameters)
        {
            // A quoted date literal is parsed into a timestamp; a column or date expression is used
            // as given. The interval is added to it.
            var dateTime = parameters[0].StartsWith("'") ? this.FormatDateTime(new[] {parameters[0]}) : parameters[0];
            var incremental = parameters[1];
            var type = parameters[2];
            // Units map to lowercase interval names, and unlisted units pass through as written.
            // For example, (d, 2, hour) gives (d + interval '2' hour), and (d, n, day) gives (d +
            // (n) * interval '1' day).
            switch (type.ToUpperInvariant())
            {
                case "SEC":
                case "SECOND":
                    type = "second";
                    break;
                case "MIN":
                case "MINUTE":
                    type = "minute";
                    break;
                case "HOUR":
                    type = "hour";
                    break;
                case "DAY":
                    type = "day";
                    break;
                case "WEEK":
                    // Weeks are converted to days, e.g. 3 gives '21' day; a column or expression
                    // amount is multiplied by 7 as given.
                    incremental = int.TryParse(incremental, out var weeks) ? (weeks * 7).ToString() : "(" + incremental + ")*7";
                    // With a column n the final text is (d + ((n)*7) * interval '1' day).
                    type = "day";
                    break;
                case "MONTH":
                    type = "month";
                    break;
                case "YEAR":
                    type = "year";
                    break;
            }

            // An integer amount is written into the interval literal; a column or expression
            // multiplies a one-unit interval.
            return string.Format(int.TryParse(incremental, out _) ? "({0} + interval '{1}' {2})" : "({0} + ({1}) * interval '1' {2})", dateTime, incremental, type);
        }

        protected override string Length(string[] parameters)
        {
            // char_length counts characters rather than bytes.
            return string.Format("char_length({0})", parameters[0]);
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
            // Start and length are passed as given, in the FROM ... FOR form.
            return string.Format("SUBSTRING({0} FROM {1} FOR {2})", parameters[0], parameters[1], parameters[2]);
        }

        protected override string FormatDate(string[] parameters)
        {
            // The base result is wrapped in to_date with the YYYY-MM-DD mask, so the value is read
            // as a date rather than as text.
            var dt = base.FormatDate(parameters);
            return string.Format("to_date({0}, 'YYYY-MM-DD')", dt);
        }

        protected override string FormatDateTime(string[] parameters)
        {
            // Works like FormatDate but uses to_timestamp, whose HH24:MI:SS mask reads 24-hour
            // time with MI for minutes.
            var dt = base.FormatDateTime(parameters);
            return string.Format("to_timestamp({0}, 'YYYY-MM-DD HH24:MI:SS')", dt);
        }

        public override SqlMacroProcessor GetNewInstance()
        {
            return new PostgreSQLMacroProcessor();
        }
    }
}
