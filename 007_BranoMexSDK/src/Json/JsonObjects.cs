namespace BranoMex.SDK.Json
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Text;

    /// <summary>A node of the JSON object model.</summary>
    public abstract class JsonBaseObject
    {
        public abstract JsonObjectType Type { get; }

        public abstract void Serialize(JsonWriter writer);

        /// <summary>Reads this node's content from the tokenizer's current token onwards.</summary>
        public abstract void Deserialize(JsonTokenizer tokenizer);

        /// <summary>Reads any value at the tokenizer's current token.</summary>
        public static JsonBaseObject ParseValue(JsonTokenizer tokenizer)
        {
            JsonBaseObject result;
            switch (tokenizer.Token)
            {
                case JsonTokenKind.ObjectStart: result = new JsonObject(); break;
                case JsonTokenKind.ArrayStart: result = new JsonArray(); break;
                // These initial values are placeholders that Deserialize overwrites.
                case JsonTokenKind.String: result = new JsonString(null); break;
                case JsonTokenKind.Number: result = new JsonNumber(0); break;
                case JsonTokenKind.True: result = new JsonTrue(); break;
                case JsonTokenKind.False: result = new JsonFalse(); break;
                case JsonTokenKind.Null: result = new JsonNull(); break;
                default: throw tokenizer.Error("value expected");
            }
            result.Deserialize(tokenizer);
            return result;
        }

        protected static void Expect(JsonTokenizer tokenizer, JsonTokenKind kind)
        {
            if (tokenizer.Token != kind)
                throw tokenizer.Error(kind + " expected");
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            Serialize(new JsonWriter(sb, false));
            return sb.ToString();
        }
    }

    public class JsonObject : JsonBaseObject
    {
        /// <summary>
        /// Pairs are kept in a list rather than a dictionary, so insertion order is kept and
        /// duplicate keys can coexist. Lookups return the first match.
        /// </summary>
        private readonly List<KeyValuePair<JsonBaseObject, JsonBaseObject>> fItems = new List<KeyValuePair<JsonBaseObject, JsonBaseObject>>();

        public JsonObject()
        {
        }

        public override JsonObjectType Type
        {
            get { return JsonObjectType.Object; }
        }

        public int Count
        {
            get { return fItems.Count; }
        }

        public void Add(JsonBaseObject key, JsonBaseObject value)
        {
            fItems.Add(new KeyValuePair<JsonBaseObject, JsonBaseObject>(key, value));
        }

        public void AddTextItem(string key, JsonBaseObject value)
        {
            Add(new JsonString(key), value);
        }

        public void AddOrReplaceTextItem(string key, JsonBaseObject value)
        {
            int index = IndexOfTextKey(key);
            if (index < 0)
                AddTextItem(key, value);
            else
                fItems[index] = new KeyValuePair<JsonBaseObject, JsonBaseObject>(fItems[index].Key, value);
        }

        public int IndexOfTextKey(string key)
        {
            for (int i = 0; i < fItems.Count; i++)
            {
                var s = fItems[i].Key as JsonString;
                // Keys compare ordinally and case-sensitively; keys that are not strings are
                // skipped.
                if (s != null && String.Equals(s.Value, key, StringComparison.Ordinal))
                    return i;
            }
            return -1;
        }

        public JsonBaseObject FindTextItem(string key)
        {
            int index = IndexOfTextKey(key);
            return index < 0 ? null : fItems[index].Value;
        }

        public JsonBaseObject GetKey(int index)
        {
            return fItems[index].Key;
        }

        public JsonBaseObject GetValue(int index)
        {
            return fItems[index].Value;
        }

        public void RemoveAt(int index)
        {
            fItems.RemoveAt(index);
        }

        public void Sort(Comparison<KeyValuePair<JsonBaseObject, JsonBaseObject>> comparison)
        {
            fItems.Sort(comparison);
        }

        public override void Serialize(JsonWriter writer)
        {
            writer.BeginContainer('{');
            for (int i = 0; i < fItems.Count; i++)
            {
                writer.NextItem(i);
                fItems[i].Key.Serialize(writer);
                // The space after the colon is written only when indenting.
                writer.Writer.Write(writer.Indent ? ": " : ":");
                fItems[i].Value.Serialize(writer);
            }
            writer.EndContainer('}', fItems.Count);
        }

        public override void Deserialize(JsonTokenizer tokenizer)
        {
            fItems.Clear();
            Expect(tokenizer, JsonTokenKind.ObjectStart);
            tokenizer.Next();
            if (tokenizer.Token == JsonTokenKind.ObjectEnd)
            {
                tokenizer.Next();
                return;
            }
            while (true)
            {
                // Unquoted identifiers are accepted as names as well as strings. true, false and
                // null are not, because the tokenizer gives them kinds of their own.
                if (tokenizer.Token != JsonTokenKind.String && tokenizer.Token != JsonTokenKind.Identifier)
                    throw tokenizer.Error("name expected");
                var key = new JsonString(tokenizer.Value);
                tokenizer.Next();
                Expect(tokenizer, JsonTokenKind.NameSeparator);
                tokenizer.Next();
                // Each Deserialize consumes its own tokens and leaves the tokenizer one past them,
                // so the separator or closing brace is checked next.
                Add(key, ParseValue(tokenizer));
                if (tokenizer.Token == JsonTokenKind.ValueSeparator)
                {
                    // After a comma a name is required, so a trailing comma as in {"a":1,} fails
                    // with "name expected".
                    tokenizer.Next();
                    continue;
                }
                Expect(tokenizer, JsonTokenKind.ObjectEnd);
                tokenizer.Next();
                return;
            }
        }
    }

    public class JsonArray : JsonBaseObject
    {
        private readonly List<JsonBaseObject> fItems = new List<JsonBaseObject>();

        public JsonArray()
        {
        }

        public JsonArray(JsonBaseObject[] items)
        {
            fItems.AddRange(items);
        }

        public override JsonObjectType Type
        {
            get { return JsonObjectType.Array; }
        }

        public int Count
        {
            get { return fItems.Count; }
        }

        public JsonBaseObject this[int index]
        {
            get { return fItems[index]; }
            set { fItems[index] = value; }
        }

        public void Add(JsonBaseObject value)
        {
            fItems.Add(value);
        }

        public override void Serialize(JsonWriter writer)
        {
            writer.BeginContainer('[');
            for (int i = 0; i < fItems.Count; i++)
            {
                writer.NextItem(i);
                fItems[i].Serialize(writer);
            }
            writer.EndContainer(']', fItems.Count);
        }

        public override void Deserialize(JsonTokenizer tokenizer)
        {
            fItems.Clear();
            Expect(tokenizer, JsonTokenKind.ArrayStart);
            tokenizer.Next();
            if (tokenizer.Token == JsonTokenKind.ArrayEnd)
            {
                tokenizer.Next();
                return;
            }
            while (true)
            {
                fItems.Add(ParseValue(tokenizer));
                if (tokenizer.Token == JsonTokenKind.ValueSeparator)
                {
                    // After a comma a value is required, so [1,] fails in ParseValue with "value
                    // expected".
                    tokenizer.Next();
                    continue;
                }
                Expect(tokenizer, JsonTokenKind.ArrayEnd);
                tokenizer.Next();
                return;
            }
        }
    }

    public class JsonString : JsonBaseObject
    {
        public JsonString(string value)
        {
            Value = value;
        }

        public string Value { get; set; }

        public override JsonObjectType Type
        {
            get { return JsonObjectType.String; }
        }

        public override void Serialize(JsonWriter writer)
        {
            writer.Writer.Write(JsonTokenizer.EncodeString(Value ?? String.Empty));
        }

        public override void Deserialize(JsonTokenizer tokenizer)
        {
            Expect(tokenizer, JsonTokenKind.String);
            Value = tokenizer.Value;
            tokenizer.Next();
        }
    }

    /// <summary>
    /// A number; Value holds an int, long, decimal or double, as given or as read (integers and
    /// plain decimals read as decimal, exponent forms as double).
    /// </summary>
    public class JsonNumber : JsonBaseObject
    {
        public JsonNumber(int value) { Value = value; }
        public JsonNumber(long value) { Value = value; }
        public JsonNumber(decimal value) { Value = value; }
        public JsonNumber(double value) { Value = value; }
        public JsonNumber(object value) { Value = value; }

        public object Value { get; set; }

        public decimal AsDecimal
        {
            get { return Convert.ToDecimal(Value, CultureInfo.InvariantCulture); }
        }

        public double AsDouble
        {
            get { return Convert.ToDouble(Value, CultureInfo.InvariantCulture); }
        }

        public override JsonObjectType Type
        {
            get { return JsonObjectType.Number; }
        }

        public override void Serialize(JsonWriter writer)
        {
            string text;
            // "R" keeps full round-trip precision for double and float. Other types use invariant
            // text, so 1.50m is written as "1.50".
            if (Value is double)
                text = ((double)Value).ToString("R", CultureInfo.InvariantCulture);
            else if (Value is float)
                text = ((float)Value).ToString("R", CultureInfo.InvariantCulture);
            else
                text = Convert.ToString(Value, CultureInfo.InvariantCulture);
            writer.Writer.Write(text);
        }

        public override void Deserialize(JsonTokenizer tokenizer)
        {
            Expect(tokenizer, JsonTokenKind.Number);
            string text = tokenizer.Value;
            decimal d;
            // Exponent forms become double. Others try decimal first, keeping "0.1" exact; text
            // beyond decimal range, such as a 40-digit integer, falls back to double.
            if (text.IndexOfAny(new char[] { 'e', 'E' }) < 0 && Decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                Value = d;
            else
                Value = Double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
            tokenizer.Next();
        }
    }

    public abstract class JsonLiteral : JsonBaseObject
    {
        protected abstract JsonTokenKind Kind { get; }
        protected abstract string Text { get; }

        public override void Serialize(JsonWriter writer)
        {
            writer.Writer.Write(Text);
        }

        public override void Deserialize(JsonTokenizer tokenizer)
        {
            Expect(tokenizer, Kind);
            tokenizer.Next();
        }
    }

    public class JsonTrue : JsonLiteral
    {
        public override JsonObjectType Type { get { return JsonObjectType.True; } }
        protected override JsonTokenKind Kind { get { return JsonTokenKind.True; } }
        protected override string Text { get { return "true"; } }
    }

    public class JsonFalse : JsonLiteral
    {
        public override JsonObjectType Type { get { return JsonObjectType.False; } }
        protected override JsonTokenKind Kind { get { return JsonTokenKind.False; } }
        protected override string Text { get { return "false"; } }
    }

    public class JsonNull : JsonLiteral
    {
        public static readonly JsonNull Null = new JsonNull();

        public override JsonObjectType Type { get { return JsonObjectType.Null; } }
        protected override JsonTokenKind Kind { get { return JsonTokenKind.Null; } }
        protected override string Text { get { return "null"; } }
    }

    /// <summary>Writes JSON text into a StringBuilder, indented or compact.</summary>
    public class JsonWriter
    {
        private readonly StringWriter fWriter;
        private readonly bool fIndent;
        private int fLevel;

        public JsonWriter(StringBuilder builder, bool indent)
        {
            fWriter = new StringWriter(builder, CultureInfo.InvariantCulture);
            fIndent = indent;
        }

        public TextWriter Writer
        {
            get { return fWriter; }
        }

        public bool Indent
        {
            get { return fIndent; }
        }

        internal void BeginContainer(char open)
        {
            fWriter.Write(open);
            fLevel++;
        }

        internal void NextItem(int index)
        {
            // A comma goes before every item but the first. When indenting, each item starts on
            // its own line at two spaces per level.
            if (index > 0)
                fWriter.Write(',');
            NewLine();
        }

        internal void EndContainer(char close, int count)
        {
            // The level drops before the line break, so the closing bracket lines up with the line
            // that opened it. An empty container writes "{}" or "[]" with no break.
            fLevel--;
            if (count > 0)
                NewLine();
            fWriter.Write(close);
        }

        private void NewLine()
        {
            if (!fIndent)
                return;
            fWriter.Write('\n');
            fWriter.Write(new string(' ', fLevel * 2));
        }
    }

    /// <summary>
    /// Splits JSON text into tokens. Token is the current token (the first one right after
    /// construction) and Value its text; Next moves on, skipping whitespace.
    /// </summary>
    public class JsonTokenizer
    {
        private readonly string fText;
        private int fPos;

        public JsonTokenizer(string text)
        {
            fText = text ?? String.Empty;
            // Reads the first token so Token is valid at once; null text gives EOF straight away.
            Next();
        }

        public JsonTokenKind Token { get; private set; }
        public string Value { get; private set; }

        public JsonTokenKind Next()
        {
            Value = null;
            while (fPos < fText.Length && Char.IsWhiteSpace(fText[fPos]))
                fPos++;
            if (fPos >= fText.Length)
                return Token = JsonTokenKind.EOF;

            char c = fText[fPos];
            switch (c)
            {
                case '{': fPos++; return Token = JsonTokenKind.ObjectStart;
                case '}': fPos++; return Token = JsonTokenKind.ObjectEnd;
                case '[': fPos++; return Token = JsonTokenKind.ArrayStart;
                case ']': fPos++; return Token = JsonTokenKind.ArrayEnd;
                case ':': fPos++; return Token = JsonTokenKind.NameSeparator;
                case ',': fPos++; return Token = JsonTokenKind.ValueSeparator;
                case '"': return Token = ReadString();
            }
            if (c == '-' || Char.IsDigit(c))
            {
                int start = fPos++;
                // Takes any run of digits, signs, dots and exponent letters; whether it forms a
                // number is settled only when JsonNumber parses it.
                while (fPos < fText.Length && ("0123456789+-.eE".IndexOf(fText[fPos]) >= 0))
                    fPos++;
                Value = fText.Substring(start, fPos - start);
                return Token = JsonTokenKind.Number;
            }
            if (Char.IsLetter(c) || c == '_' || c == '$')
            {
                int start = fPos;
                while (fPos < fText.Length && (Char.IsLetterOrDigit(fText[fPos]) || fText[fPos] == '_' || fText[fPos] == '$'))
                    fPos++;
                Value = fText.Substring(start, fPos - start);
                switch (Value)
                {
                    // These words match case-sensitively, so "True" is an Identifier.
                    case "true": return Token = JsonTokenKind.True;
                    case "false": return Token = JsonTokenKind.False;
                    case "null": return Token = JsonTokenKind.Null;
                }
                return Token = JsonTokenKind.Identifier;
            }
            // Position does not move past the bad character, so calling Next again returns the
            // same SyntaxError.
            Value = c.ToString();
            return Token = JsonTokenKind.SyntaxError;
        }

        private JsonTokenKind ReadString()
        {
            var sb = new StringBuilder();
            fPos++;
            while (fPos < fText.Length)
            {
                char c = fText[fPos++];
                if (c == '"')
                {
                    Value = sb.ToString();
                    return JsonTokenKind.String;
                }
                if (c != '\\')
                {
                    sb.Append(c);
                    continue;
                }
                if (fPos >= fText.Length)
                    break;
                c = fText[fPos++];
                switch (c)
                {
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    case 'u':
                        // Fewer than four characters left gives SyntaxError; non-hex digits make
                        // Int32.Parse throw FormatException. Each escape yields one UTF-16 unit,
                        // so escaped surrogate pairs join into one character.
                        if (fPos + 4 > fText.Length)
                            return JsonTokenKind.SyntaxError;
                        sb.Append((char)Int32.Parse(fText.Substring(fPos, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                        fPos += 4;
                        break;
                    // Any other escaped character stands for itself, which covers \", \\ and \/.
                    default: sb.Append(c); break;
                }
            }
            // A string with no closing quote, or ending on a lone backslash, gives SyntaxError.
            return JsonTokenKind.SyntaxError;
        }

        internal Exception Error(string message)
        {
            // The position is just past the current token, since reading it has already moved
            // fPos.
            return new FormatException(String.Format("JSON: {0} at position {1}, found {2}", message, fPos, Token));
        }

        /// <summary>Returns the value as a quoted JSON string literal.</summary>
        public static string EncodeString(string value)
        {
            var sb = new StringBuilder((value ?? String.Empty).Length + 2);
            sb.Append('"');
            foreach (char c in value ?? String.Empty)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < ' ')
                            sb.AppendFormat(CultureInfo.InvariantCulture, "\\u{0:x4}", (int)c);
                        else
                            sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
            return sb.ToString();
        }
    }
}
