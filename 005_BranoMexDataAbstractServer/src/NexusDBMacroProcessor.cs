/*
 * Translates the macro set into NexusDB SQL. Current values use the CURRENT_DATE, CURRENT_TIME and
 * CURRENT_TIMESTAMP keywords, and lengths use CHAR_LENGTH. Date formatting puts a DATE or
 * TIMESTAMP keyword in front of the base result. AddTime adds an INTERVAL to the date, rewriting
 * SEC, MIN and WEEK into units and amounts the interval takes.
 */
namespace BranoMex.DataAbstract.Server
{
    using System;

    public class NexusDBMacroProcessor : SqlMacroProcessor
    {
        public NexusDBMacroProcessor()
            : base("yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss",false, ":")
        {
        }

        protected override string FormatDateTime(string[] parameters)
        {
            // The keyword is joined to the base text with no space between them.
            return string.Format("TIMESTAMP{0}", base.FormatDateTime(parameters));
        }

        protected override string FormatDate(string[] parameters)
        {
            return string.Format("DATE{0}", base.FormatDate(parameters));
        }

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

        protected override string DatePart(string[] parameters)
        {
            return "????";
        }

        protected override string AddTime(string[] parameters)
        {
            // A quoted date argument is turned into a TIMESTAMP literal before the interval is
            // added; a column or date expression is used as given.
            var sDate = parameters[0].StartsWith("'") ? this.FormatDateTime(new[] {parameters[0]}) : parameters[0];
            // The amount is a number or an expression. For example, (d, 3, min) gives d + INTERVAL
            // '3' MINUTE, and (d, n, day) gives d + (n) * INTERVAL '1' DAY.
            var iValue = parameters[1];
            // The unit defaults to its uppercased text, so HOUR, DAY, MONTH, YEAR and any unlisted
            // unit pass through unchanged.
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
                    // Weeks become days, e.g. 2 WEEK becomes INTERVAL '14' DAY; a column or
                    // expression amount is multiplied by 7 as given.
                    sType = "DAY";
                    // With a column n the amount becomes (n)*7, so the final text is d + ((n)*7) *
                    // INTERVAL '1' DAY.
                    iValue = int.TryParse(iValue, out var weeks) ? (weeks * 7).ToString() : "(" + iValue + ")*7";
                    break;
                case "MONTH":
                    break;
                case "YEAR":
                    break;
            }

            // An integer amount is quoted, as the interval syntax here expects; a column or
            // expression multiplies a one-unit interval.
            return string.Format(int.TryParse(iValue, out _) ? "{0} + INTERVAL '{1}' {2}" : "{0} + ({1}) * INTERVAL '1' {2}", sDate, iValue, sType);
        }



        protected override string Length(string[] parameters)
        {
            // CHAR_LENGTH counts characters.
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

        public override SqlMacroProcessor GetNewInstance()
        {
            return new NexusDBMacroProcessor();
        }
    }
}
