/*
 * Translates the macro set into SQL Server expressions, each override building text from argument
 * strings that are already evaluated. Current values come from GetDate(). The versioned subclasses
 * replace a few of these pieces and inherit the rest.
 */
namespace BranoMex.DataAbstract.Server
{
    using System;

    public class MSSQLMacroProcessor : SqlMacroProcessor
    {
        public MSSQLMacroProcessor()
            : base("yyyyMMdd", "yyyyMMdd HH:mm:ss.fff", false, "@")
        {
        }

        protected override string DateTime(string[] parameters)
        {
            return "GetDate()";
        }

        protected override string Date(string[] parameters)
        {
            return "CAST(GetDate() AS DATE)";
        }

        /// <summary>
        /// Builds its text by subtracting the Date macro's text from the DateTime macro's text, so
        /// a subclass that overrides Date changes this output too.
        /// </summary>
        protected override string Time(string[] parameters)
        {
            return $"({this.DateTime(parameters)}-{this.Date(parameters)})";
        }

        protected override string DatePart(string[] parameters)
        {
            var dateTime = parameters[0];
            var part = parameters[1];
            // The match ignores case: SEC and MIN are expanded and the other known names are
            // uppercased. An unrecognised part is passed through as written, e.g. (OrderDate, sec)
            // gives DATEPART(SECOND, OrderDate).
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

            return string.Format("DATEPART({0}, {1})", part, dateTime);
        }

        protected override string AddTime(string[] parameters)
        {
            // The parameters are date, amount and unit, and dateadd takes them in reverse order.
            // Only MIN and SEC are renamed; any other unit text goes in as given, e.g. (d, 5, min)
            // gives dateadd(minute, 5, d) and (d, 2, day) gives dateadd(day, 2, d).
            if (string.Equals(parameters[2], "MIN", StringComparison.OrdinalIgnoreCase))
            {
                return string.Format("dateadd(minute, {0}, {1})", parameters[1], parameters[0]);
            }
            
            if (string.Equals(parameters[2], "SEC", StringComparison.OrdinalIgnoreCase))
            {
                return string.Format("dateadd(second, {0}, {1})", parameters[1], parameters[0]);
            }
            
            return string.Format("dateadd({0}, {1}, {2})", parameters[2], parameters[1], parameters[0]);
        }
        
        protected override string Length(string[] parameters)
        {
            return string.Format("len({0})", parameters[0]);
        }

        protected override string LowerCase(string[] parameters)
        {
            return string.Format("lower({0})", parameters[0]);
        }

        protected override string UpperCase(string[] parameters)
        {
            return string.Format("upper({0})", parameters[0]);
        }

        protected override string Trim(string[] parameters)
        {
            // Uses the TRIM ... FROM form with the character expression from GetTrimChar. The
            // versioned subclasses override this with LTRIM(RTRIM(...)), which takes no trim
            // character.
            return string.Format("TRIM({1} FROM {0})", parameters[0], GetTrimChar(parameters));
        }

        protected override string TrimLeft(string[] parameters)
        {
            return string.Format("LTRIM({0})", parameters[0]);
        }

        protected override string TrimRight(string[] parameters)
        {
            return string.Format("RTRIM({0})", parameters[0]);
        }

        protected override string Copy(string[] parameters)
        {
            // Start position and length are passed through unchanged, so they follow SUBSTRING's
            // 1-based counting.
            return string.Format("SUBSTRING({0}, {1}, {2})", parameters[0], parameters[1], parameters[2]);
        }

        protected override string NoLock(string[] parameters)
        {
            // The leading and trailing spaces let the hint be spliced straight after a table name
            // without extra spacing.
            return " (NOLOCK) ";
        }

        public override SqlMacroProcessor GetNewInstance()
        {
            return new MSSQLMacroProcessor();
        }
    }
}
