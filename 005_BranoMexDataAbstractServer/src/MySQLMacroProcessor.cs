/*
 * Translates the macro set into MySQL expressions built from argument strings that are already
 * evaluated. Current values come from CURRENT_TIMESTAMP(6), CURDATE() and CURTIME(), and date
 * parts map to functions of the same name. AddTime formats its date argument with FormatDateTime
 * and then applies DATE_ADD with an INTERVAL.
 */
namespace BranoMex.DataAbstract.Server
{
    using System;

    public class MySQLMacroProcessor : SqlMacroProcessor
    {
        public MySQLMacroProcessor()
            : base("YYYY-MM-DD", "YYYY-MM-DD HH24:MI:SS", false, string.Empty)
        {
        }

        protected override string DateTime(string[] parameters)
        {
            // The (6) asks for microsecond precision. string.Format with no arguments returns the
            // text unchanged.
            return string.Format("CURRENT_TIMESTAMP(6)");
        }

        protected override string Date(string[] parameters)
        {
            return "CURDATE()";
        }

        protected override string Time(string[] parameters)
        {
            return "CURTIME()";
        }

        protected override string DatePart(string[] parameters)
        {
            var dateTime = parameters[0];
            var part = parameters[1];

            // Each part maps to a MySQL function of that name, e.g. (d, min) gives MINUTE(d). An
            // unrecognised part is used as written as the function name.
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
                    part = "WEEK";
                    break;
                case "MONTH":
                    part = "MONTH";
                    break;
                case "YEAR":
                    part = "YEAR";
                    break;
            }

            return string.Format("{0}({1})", part, dateTime);
        }

        protected override string AddTime(string[] parameters)
        {
            // The date goes through FormatDateTime, so DATE_ADD receives DATE_FORMAT text rather
            // than the raw column or literal.
            var sDate = this.FormatDateTime(new[] {parameters[0]});
            var iValue = parameters[1];
            // The unit defaults to its uppercased text. Only SEC and MIN need renaming, because
            // the other listed units are already interval keywords. For example, (d, 5, sec) gives
            // DATE_ADD(DATE_FORMAT(d, '%Y-%m-%d %H:%i:%s'), INTERVAL 5 SECOND).
            var sType = parameters[2].ToUpperInvariant();
            switch (parameters[2].ToUpperInvariant())
            {
                case "SEC":
                    sType = "SECOND";
                    break;
                case "MIN":
                    sType = "MINUTE";
                    break;
                case "HOUR":
                    break;
                case "DAY":
                    break;
                case "WEEK":
                    break;
                case "MONTH":
                    break;
                case "YEAR":
                    break;
            }

            return string.Format("DATE_ADD({0}, INTERVAL {1} {2})", sDate, iValue, sType);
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
            // Start and length are passed as given, in the FROM ... FOR form.
            return string.Format("SUBSTRING({0} FROM {1} FOR {2})", parameters[0], parameters[1], parameters[2]);
        }

        protected override string FormatDate(string[] parameters)
        {
            // The argument is passed through as an expression: a column stays a column and
            // '2020-01-01' stays a literal.
            return string.Format("DATE_FORMAT({0}, '%Y-%m-%d')", parameters[0]);
        }

        protected override string FormatDateTime(string[] parameters)
        {
            // In MySQL's specifiers %i is minutes and %s is seconds, giving year-month-day
            // hours:minutes:seconds text.
            return string.Format("DATE_FORMAT({0}, '%Y-%m-%d %H:%i:%s')", parameters[0]);
        }
        
        public override SqlMacroProcessor GetNewInstance()
        {
            return new MySQLMacroProcessor();
        }
    }
}
