/*
 * Turns the path and query string of an OData-style request URL into a flat description: a table
 * name, optional key values, an optional field, a raw-value flag and the recognised $ options. The
 * constructor drives everything. It decodes the path segments and lets an optional processor
 * rewrite them. It then pulls the keys out with ParseParameters and sends each $ option to
 * ParseOrderBy, ParseFilter or ParseFormat, keeping other query pairs as they are. Filter text
 * goes through a recursive-descent parser over tokens from ODataFilterParser, with one method per
 * precedence level, building a tree of ODataBinary, ODataUnary, ODataCall, ODataField,
 * ODataSqlParameter and ODataValue nodes. Malformed input raises ODataException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Globalization;

namespace BranoMex.DataAbstract.Server
{
    internal class ODataQueryParser
    {
        #region Parsing Strings

        /// <summary>
        /// Parses the text inside a table's parentheses into name/value pairs. Input with no '=',
        /// or input wrapped in single quotes, becomes one pair with an empty name, so "5" gives
        /// ("", "5"). Other input is read as comma-separated name=value items, so "Id=1,Name='a,b'"
        /// gives ("Id", "1") and ("Name", "a,b").
        /// </summary>
        static KeyValuePair<string, string>[] ParseParameters(string aValue)
        {
            if (aValue == "")
                return new KeyValuePair<string, string>[0];

            if ((aValue.IndexOf('=') == -1) || (aValue.StartsWith('\'') && aValue.EndsWith('\'')))
            {
                aValue = FormatEntityKeyString(aValue);
                return new KeyValuePair<string, string>[] { new KeyValuePair<string, string>(string.Empty, aValue) };
            }

            int i = 0;
            List<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>>();

            while (true)
            {
                string name = null;
                string value = null;
                bool isStr = false;

                int start = i;
                // Names may contain only ASCII letters, digits, '_' and '-'. Scanning stops at the
                // first other character, which must be a space or '='.
                while ((i < aValue.Length) && ((aValue[i] == '_') || (aValue[i] == '-') || ((aValue[i] >= 'A') && (aValue[i] <= 'Z')) || ((aValue[i] >= 'a') && (aValue[i] <= 'z')) || ((aValue[i] >= '0') && (aValue[i] <= '9'))))
                    i++;

                if (i < aValue.Length)
                    name = aValue.Substring(start, i - start);
                if (string.IsNullOrEmpty(name))
                    throw new ODataException("Invalid parameter name for OData request");

                while ((i < aValue.Length) && (aValue[i] == ' '))
                    i++;

                if (aValue[i] != '=')
                    throw new ODataException("= expected in parameter string after " + name);
                i++;

                while ((i < aValue.Length) && (aValue[i] == ' '))
                    i++;

                start = i;

                // isStr flips on each single quote, so commas inside a quoted value do not end it.
                // A doubled quote flips it twice and leaves the state unchanged.
                while ((i < aValue.Length) && ((aValue[i] != ',') || isStr))
                {
                    if (aValue[i] == '\'')
                        isStr = !isStr;
                    i++;
                }

                value = aValue.Substring(start, i - start);
                if (value == null)
                    throw new ODataException("Invalid value");

                // Each value is normalised the same way as an unnamed key, so quotes and numeric
                // type suffixes are removed.
                value = FormatEntityKeyString(value);

                parameters.Add(new KeyValuePair<string, string>(name, value));

                if (i >= aValue.Length)
                    break;

                // Skips the separating comma so the next pass starts at the following name. Only
                // spaces around '=' are skipped, so a space after the comma leaves the next name
                // empty, and it is rejected.
                if (aValue[i] == ',')
                    i++;
            }

            return parameters.ToArray();
        }

        /// <summary>
        /// Converts an OData literal to plain text. guid'x' becomes "{x}". A number with a type
        /// suffix l, L, f, F, m or M loses the suffix, so "10L" gives "10" and "-2.5m" gives
        /// "-2.5". A single-quoted string loses its quotes and each doubled quote becomes one, so
        /// "'O''Neil'" gives "O'Neil". Anything else, including null or empty, comes back
        /// unchanged.
        /// </summary>
        static string FormatEntityKeyString(string aValue)
        {
            if (string.IsNullOrEmpty(aValue))
                return aValue;

            //special added for guid'00000000-0000-0000-0000-000000000000'
            if (aValue.StartsWith("guid'") && aValue.EndsWith('\''))
            {
                // Removes the five-character "guid'" prefix and the closing quote, hence a length
                // of the total minus 6.
                return "{" + aValue.Substring(5, aValue.Length - 6) + "}";
            }
            else if (((aValue[0] == '+') || (aValue[0] == '-') || char.IsDigit(aValue[0])) && ((aValue[aValue.Length - 1] == 'l') || (aValue[aValue.Length - 1] == 'L') || (aValue[aValue.Length - 1] == 'f') || (aValue[aValue.Length - 1] == 'M') || (aValue[aValue.Length - 1] == 'm') || (aValue[aValue.Length - 1] == 'F')))
                return aValue.Substring(0, aValue.Length - 1);
            else if (aValue.StartsWith('\'') && aValue.EndsWith('\''))
                return aValue.Substring(1, aValue.Length - 2).Replace("''", "'");

            return aValue;
        }

        /// <summary>
        /// Each comma-separated item is a field name, optionally followed by a direction word;
        /// "Name desc,Id asc" gives Name descending and Id ascending. Only "desc", in any case,
        /// selects descending. Any other word gives ascending, and an item without a space sets no
        /// direction at all. Empty items between commas are dropped.
        /// </summary>
        static ColumnSorting[] ParseOrderBy(string aValue)
        {
            var parts = aValue.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            ColumnSorting[] result = new ColumnSorting[parts.Length];
            for (int i = 0; i < parts.Length; i++)
                if (parts[i].Contains(' '))
                {
                    // Splits into at most two parts, so in "Name desc extra" the direction text is
                    // "desc extra" as a whole, which is not "desc" and yields ascending.
                    var subparts = parts[i].Split(new char[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);

                    result[i] = new ColumnSorting()
                    {
                        FieldName = subparts[0],
                        SortDirection = (subparts.Length > 1 && subparts[1].ToLower() == "desc") ? ColumnSortDirection.Descending : ColumnSortDirection.Ascending,
                    };
                }
                else
                    result[i] = new ColumnSorting()
                    {
                        FieldName = parts[i]
                    };

            return result;
        }

        static ODataFilter ParseFilter(string aValue)
        {
            // An empty filter yields null, meaning no filtering.
            if (aValue == "")
                return null;
            ODataFilterParser p = new ODataFilterParser(aValue);
            var result = ParseFilterExpression(p);
            // The expression must use up every token, so any text left over after a complete
            // expression is rejected here.
            if (p.Curr != ODataToken.EOF)
                throw new ODataException("Invalid filter string");

            return result;
        }

        static ODataFormat ParseFormat(string aValue)
        {
            // Matching ignores case, and an empty value selects Atom just as "ATOM" does.
            switch (aValue.ToUpperInvariant())
            {
                case "JSON":
                    return ODataFormat.Json;

                case "":
                case "ATOM":
                    return ODataFormat.Atom;
            }

            throw new ODataException(string.Format("Invalid format: {0}", aValue));
        }

        #endregion

        #region ODataFilterParser stuff

        /// <summary>
        /// Precedence from lowest to highest is or, and, then comparisons, then + and -, then *, /
        /// and mod. The right side of "or" is parsed as a whole expression, so "a or b and c"
        /// groups as "a or (b and c)"; the other binary levels are left-associative.
        /// </summary>
        static ODataFilter ParseFilterExpression(ODataFilterParser p)
        {
            ODataFilter lhs = ParseFilterCompareExpression(p);

            while (true)
            {
                switch (p.Curr)
                {
                    case ODataToken.OperatorOr:
                    case ODataToken.OperatorAnd:
                        ODataBinaryOperator op = p.Curr == ODataToken.OperatorOr ? ODataBinaryOperator.Or : ODataBinaryOperator.And;
                        p.Next();
                        // For And, the right side is a single comparison, so "a And b And c"
                        // builds ((a And b) And c) through this loop.
                        ODataFilter rhs = op == ODataBinaryOperator.Or ? ParseFilterExpression(p) : ParseFilterCompareExpression(p);
                        lhs = new ODataBinary(lhs, rhs, op);
                        break;

                    default:
                        return lhs;
                }
            }
        }

        /// <summary>
        /// Comparisons chain left to right, so "a Eq b Ne c" becomes ((a Eq b) Ne c). Operands are
        /// addition-level expressions, so "x Add 1 Gt y" compares (x Add 1) with y.
        /// </summary>
        static ODataFilter ParseFilterCompareExpression(ODataFilterParser p)
        {
            ODataFilter lhs = ParseFilterAdditionExpression(p);
            while (true)
            {
                ODataBinaryOperator op;
                switch (p.Curr)
                {
                    case ODataToken.OperatorEq:
                        op = ODataBinaryOperator.Eq;
                        break;

                    case ODataToken.OperatorNe:
                        op = ODataBinaryOperator.Ne;
                        break;

                    case ODataToken.OperatorGe:
                        op = ODataBinaryOperator.Ge;
                        break;

                    case ODataToken.OperatorLe:
                        op = ODataBinaryOperator.Le;
                        break;

                    case ODataToken.OperatorLt:
                        op = ODataBinaryOperator.Lt;
                        break;

                    case ODataToken.OperatorGt:
                        op = ODataBinaryOperator.Gt;
                        break;

                    default:
                        return lhs;
                }

                p.Next();
                ODataFilter rhs = ParseFilterAdditionExpression(p);
                lhs = new ODataBinary(lhs, rhs, op);
            }
        }

        /// <summary>
        /// Add and Sub bind tighter than comparisons and looser than Mul, Div and Mod. Each operand
        /// is a multiply-level expression, and chains group from the left: "a Sub b Add c" is ((a
        /// Sub b) Add c).
        /// </summary>
        static ODataFilter ParseFilterAdditionExpression(ODataFilterParser p)
        {
            ODataFilter lhs = ParseFilterMultiplyExpression(p);
            while (true)
            {
                ODataBinaryOperator op;
                switch (p.Curr)
                {
                    case ODataToken.OperatorAdd:
                        op = ODataBinaryOperator.Add;
                        break;

                    case ODataToken.OperatorSub:
                        op = ODataBinaryOperator.Sub;
                        break;

                    default:
                        return lhs;
                }

                p.Next();

                ODataFilter rhs = ParseFilterMultiplyExpression(p);
                lhs = new ODataBinary(lhs, rhs, op);
            }
        }

        /// <summary>
        /// Operands here are single values, so Mul, Div and Mod group from the left and bind
        /// tightest of the binary operators.
        /// </summary>
        static ODataFilter ParseFilterMultiplyExpression(ODataFilterParser p)
        {
            ODataFilter lhs = ParseFilterValueExpression(p);
            while (true)
            {
                ODataBinaryOperator op;
                switch (p.Curr)
                {
                    case ODataToken.OperatorMul:
                        op = ODataBinaryOperator.Mul;
                        break;

                    case ODataToken.OperatorDiv:
                        op = ODataBinaryOperator.Div;
                        break;

                    case ODataToken.OperatorMod:
                        op = ODataBinaryOperator.Mod;
                        break;

                    default:
                        return lhs;
                }

                p.Next();
                ODataFilter rhs = ParseFilterValueExpression(p);
                lhs = new ODataBinary(lhs, rhs, op);
            }
        }

        static ODataFilter ParseFilterValueExpression(ODataFilterParser p)
        {
            // Parses one operand: an identifier, a function call, Not, a number, a parenthesised
            // expression, a quoted string or null. Any other token is a syntax error that reports
            // the tokenizer's current index.
            switch (p.Curr)
            {
                case ODataToken.Identifier:
                    {
                        string id = p.CurrVal;
                        p.Next();

                        // An identifier followed by '(' is a function call. Its arguments are full
                        // expressions separated by commas, and "f()" yields a call with an empty
                        // argument array.
                        if (p.Curr == ODataToken.OpeningParenthesis)
                        {
                            p.Next();

                            if (p.Curr == ODataToken.ClosingParenthesis)
                            {
                                p.Next();
                                return new ODataCall(id, new ODataFilter[0]);
                            }
                            else
                            {
                                List<ODataFilter> parameters = new List<ODataFilter>();

                                while (true)
                                {
                                    parameters.Add(ParseFilterExpression(p));

                                    switch (p.Curr)
                                    {
                                        case ODataToken.ClosingParenthesis:
                                            p.Next();
                                            return new ODataCall(id, parameters.ToArray());

                                        case ODataToken.Comma:
                                            p.Next();
                                            break;
                                    }
                                }
                            }
                        }

                        // Identifiers starting with '@' become SQL parameters, and all others
                        // become field names.
                        if (id.StartsWith('@'))
                            return new ODataSqlParameter(id);
                        else
                            return new ODataField(id);
                    }

                case ODataToken.OperatorNot:
                    p.Next();
                    // Not takes a single value as its operand, so "Not a Eq b" parses as ((Not a)
                    // Eq b).
                    return new ODataUnary(ParseFilterValueExpression(p), ODataUnaryOperator.Not);

                case ODataToken.IntegerNumber:
                    {
                        // The last character picks the number type. "12L" gives the Int64 12.
                        // "1.5" or "2E3" gives a Double parsed with invariant culture. "42" gives
                        // the Int64 42.
                        char type = p.CurrVal[p.CurrVal.Length - 1];
                        ODataFilter result;
                        if (type == 'l' || type == 'L')
                            result = new ODataValue(
                                Int64.Parse(
                                    p.CurrVal.Substring(0, p.CurrVal.Length - 1)));
                        else if (p.CurrVal.IndexOfAny(new char[] { '.', 'E' }) != -1)
                            result = new ODataValue(
                                Double.Parse(p.CurrVal,
                                    NumberFormatInfo.InvariantInfo));
                        else
                            result = new ODataValue(Int64.Parse(p.CurrVal));
                        p.Next();
                        return result;
                    }

                case ODataToken.OpeningParenthesis:
                    p.Next();
                    var lResult = ParseFilterExpression(p);
                    // A parenthesised group must be closed right after its inner expression.
                    if (p.Curr != ODataToken.ClosingParenthesis)
                        throw new ODataException("filter: Syntax error at " + p.Index);
                    p.Next();
                    return lResult;

                case ODataToken.StringValue:
                    {
                        // Strips the surrounding quotes and turns each doubled quote into one, as
                        // FormatEntityKeyString does for key values.
                        ODataFilter result = new ODataValue(p.CurrVal.Substring(1, p.CurrVal.Length - 2).Replace("''", "'"));

                        p.Next();
                        return result;
                    }

                case ODataToken.Null:
                    p.Next();
                    return new ODataValue(null);

                default:
                    throw new ODataException("filter: Syntax error at " + p.Index);
            }
        }

        #endregion

        public ODataQueryParser(string path, ODataTargetUrlProcessor processor, string query)
        {
            // Empty segments are dropped, so "/Orders//Name/" gives the two segments Orders and
            // Name, and each segment is URL-decoded before use.
            var segments = path.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < segments.Length; i++)
            {
                segments[i] = HttpUtility.UrlDecode(segments[i]);
            }

            if (segments.Length > 0)
            {
                // The processor receives the raw path and the decoded segments, and its result
                // replaces the segments.
                segments = processor?.ProcessUrl(path, segments);
                Table = segments[0];

                // A key list in parentheses may follow the table name: "Orders(Id=5,Line=2)" sets
                // Table to "Orders" and Keys to ("Id", "5") and ("Line", "2").
                int kp = Table.IndexOf('(');
                if (kp >= 0)
                {
                    string kpr = Table.Substring(kp + 1);
                    Table = Table.Substring(0, kp);
                    if (kpr.LastIndexOf(')') != (kpr?.Length ?? 0) - 1)
                        throw new ODataException("Table key information not properly closed");
                    // Drops the closing ')' so that only the key text reaches ParseParameters.
                    kpr = kpr.Substring(0, kpr.Length - 1);
                    Keys = ParseParameters(kpr);
                }

                // The second segment names a field, and an optional third segment must be
                // "$value"; either "$value" or a field of "$count" marks the request as asking for
                // a bare value. "Orders(1)/Name/$value" sets Field to "Name" and RawValue to true.
                if (segments.Length > 1)
                {
                    if (segments.Length > 3)
                        throw new ODataException("Invalid path; 3 levels maximum (Table/Field/$value)");
                    if (segments.Length > 2)
                    {
                        if (segments[2] == "$value")
                            RawValue = true;
                        else
                            throw new ODataException("Invalid path; 3 levels maximum and last element has to be $value (Table/Field/$value)");
                    }
                    if (segments[1] == "$count")
                        RawValue = true; // This is not 100% right, as the OData spec has a $count for the collection as well, but is just is internally handled the same at this stage
                    Field = segments[1];
                }
            }

            List<KeyValuePair<string, string>> otherQueryStrings = null;

            int index = 0;
            // The query is split on '&' with empty pieces dropped, and a null query counts as
            // empty.
            var subquerys = (query ?? "").Split('&', StringSplitOptions.RemoveEmptyEntries);

            if (subquerys != null)
                for (; index < subquerys.Length; index++)
                {
                    var aValue = subquerys[index];
                    // A limit of 2 keeps any later '=' inside the value, as in "$filter=a eq
                    // 'x=y'". Each piece must contain at least one '='.
                    string[] parts = aValue.Split(new char[] { '=' }, 2);

                    if (parts.Length != 2)
                        throw new ODataException("Invalid query parameter");

                    parts[0] = HttpUtility.UrlDecode(parts[0]);
                    parts[1] = HttpUtility.UrlDecode(parts[1]);

                    // Only names starting with '$' count as OData options and set HasParameters.
                    // An unknown $ name throws, while $expand and $inlinecount are accepted and
                    // ignored.
                    if (parts[0].StartsWith('$'))
                    {
                        HasParameters = true;

                        switch (parts[0])
                        {
                            case "$orderby": OrderBy = ODataQueryParser.ParseOrderBy(parts[1]); break;
                            // The value is parsed as unsigned, so a negative count fails with an
                            // exception instead of being stored.
                            case "$top": Top = (int)uint.Parse(parts[1]); break;
                            case "$skip": Skip = (int)uint.Parse(parts[1]); break;
                            case "$filter": Filter = ODataQueryParser.ParseFilter(parts[1]); break;
                            case "$expand": break;
                            case "$format": Format = ODataQueryParser.ParseFormat(parts[1]); break;
                            // Select keeps each field name exactly as written between commas,
                            // spaces included.
                            case "$select": Select = parts[1].Split(','); break;
                            case "$inlinecount": break;

                            default: throw new ODataException("Unknown odata query parameter: " + parts[0]);
                        }
                    }
                    else
                    {
                        // Non-$ pairs keep their order of appearance.
                        if (otherQueryStrings == null)
                            otherQueryStrings = new List<KeyValuePair<string, string>>();

                        otherQueryStrings.Add(new KeyValuePair<string, string>(parts[0], parts[1]));
                    }
                }

            // OtherQueryStrings stays null when the query has no non-$ pairs.
            if (otherQueryStrings != null)
                OtherQueryStrings = otherQueryStrings.ToArray();
        }

        public ColumnSorting[] OrderBy { get; set; }
        /// <summary>
        /// Top, Skip and Format stay null when their option is absent, which tells callers the
        /// option was not given.
        /// </summary>
        public int? Top { get; set; }
        public int? Skip { get; set; }
        public ODataFilter Filter { get; set; }
        public ODataFormat? Format { get; set; }
        public string[] Select { get; set; }
        public bool HasParameters { get; set; }
        /// <summary>
        /// Table stays null for a path with no segments, and Field stays null unless a second
        /// segment exists.
        /// </summary>
        public string Table { get; set; }
        public string Field { get; set; }
        public bool RawValue { get; set; }

        /// <summary>
        /// Keys stays null when the table segment has no parentheses.
        /// </summary>
        public KeyValuePair<string, string>[] Keys { get; set; }
        public KeyValuePair<string, string>[] OtherQueryStrings { get; set; }
    }

}
