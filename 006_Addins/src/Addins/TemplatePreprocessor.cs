/*
 * Expands a text template in four passes over one StringBuilder: IF/ELSE/ENDIF blocks are resolved
 * against a set of defined names, FOREACH blocks are repeated once per item of a replacement value
 * split on "||", every replacement key is substituted by its value, and IDENTIFIER markers become
 * letter/digit/underscore text. The static Process builds a one-off instance that holds the
 * defines and replacements shared by all passes. Loops run after conditionals and before plain
 * replacement, so a loop's argument name is still intact when it is swapped for each item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Addins
{
    internal sealed class TemplatePreprocessor
    {
        private const string TL_PREFIX = "{##";
        private const string TL_POSTFIX = "##}";

        private const string TL_IF = TL_PREFIX + "IF ";
        private const string TL_ELSE = TL_PREFIX + "ELSE" + TL_POSTFIX;
        private const string TL_ENDIF = TL_PREFIX + "ENDIF" + TL_POSTFIX;

        /// <summary>
        /// TL_OR and TL_SEPARATOR are both "||" but serve different uses: one splits IF conditions,
        /// the other splits a FOREACH value into items.
        /// </summary>
        private const string TL_OR = "||";
        private const string TL_AND = "&&";

        private const string TL_FOREACH = TL_PREFIX + "FOREACH ";
        private const string TL_ENDLOOP = TL_PREFIX + "ENDFOR" + TL_POSTFIX;
        private const string TL_SEPARATOR = "||";

        private const string TL_IDENTIFIER = TL_PREFIX + "IDENTIFIER";
        
        private readonly HashSet<string> fDefines;
        private readonly IDictionary<string, string> fReplacements;

        /// <summary>
        /// Copies the inclusive range startPosition..endPosition, turning every character other
        /// than an ASCII letter or digit into '_'; for example "My Form-1" becomes "My_Form_1".
        /// </summary>
        private static string ConvertToIdentifier(StringBuilder source, int startPosition, int endPosition)
        {
            StringBuilder result = new StringBuilder(endPosition - startPosition + 1);
            for (int i = startPosition; i != (endPosition+1); i++)
            {
                char t = source[i];

                if ((t >= (uint)'A' & t <= (uint)'Z') || (t >= (uint)'a' & t <= (uint)'z') || (t >= (uint)'0' & t <= (uint)'9'))
                    result.Append(t);
                else
                    result.Append('_');
            }

            return result.ToString();
        }

        /// <summary>
        /// Reads the condition as OR-groups of AND-terms: a term holds when its trimmed name is in
        /// fDefines, or is absent when prefixed with "!". With defines {A}, "A &amp;&amp; !B || C"
        /// gives true from the first group; an empty condition gives false.
        /// </summary>
        private bool EvaluateCondition(string condition)
        {
            bool result = false;

            string[] orParts = condition.Split(new[] { TL_OR }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i != orParts.Length; )
            {
                string orPart = orParts[i];

                bool innerResult = true;
                string[] andParts = orPart.Split(new[] { TL_AND }, StringSplitOptions.RemoveEmptyEntries);
                for (int j = 0; j != andParts.Length; )
                {
                    string andPart = andParts[j].Trim();

                    bool invertCondition = false;
                    // A lone "!" is longer than 1 only with a name, so "!" by itself is looked up
                    // literally.
                    if(andPart.Length > 1 && andPart.StartsWith("!"))
                    {
                        invertCondition = true;
                        andPart = andPart.Substring(1);
                    }

                    // The XOR is true exactly when the name's presence differs from the inversion
                    // flag, i.e. the term holds.
                    if (!(invertCondition ^ fDefines.Contains(andPart)))
                    {
                        innerResult = false;
                        break;
                    }

                    j++;
                }

                result = result || innerResult;

                i++;
            }

            return result;
        }

        /// <summary>
        /// Each round rescans the current text, resolves the first IF block found at or after
        /// startPosition and splices the chosen branch in. The loop stops when no IF, no ENDIF or
        /// no closing "##}" remains.
        /// </summary>
        private void UnwrapConditionalStatements(StringBuilder source, int startPosition)
        {
            while (true)
            {
                string sourceString = source.ToString();

                int ifPos = sourceString.IndexOf(TL_IF, startPosition, StringComparison.Ordinal);
                if (ifPos < 0)
                    return ;

                // Search start just past the IF marker, used to look for a nested IF and for ELSE.
                int valueStartPos = ifPos + TL_IF.Length + TL_POSTFIX.Length;
                int nestedIfPos = sourceString.IndexOf(TL_IF, valueStartPos, StringComparison.Ordinal);
                int endifPos = sourceString.IndexOf(TL_ENDIF, startPosition, StringComparison.Ordinal);

                if (endifPos < ifPos)
                    return;

                if (endifPos < 0)
                    return;

                // Another IF before the first ENDIF means nesting: inner blocks are resolved first
                // by recursion, then the outer one is rescanned.
                if (endifPos > nestedIfPos && nestedIfPos > -1)
                {
                    UnwrapConditionalStatements(source, valueStartPos);
                    continue;
                }
                
                int sourceStringLength = sourceString.Length;
                int pos = ifPos + TL_IF.Length;
                while (!(pos >= sourceStringLength || sourceString[pos] != ' ')) pos++;

                int ifArgStart = pos;
                int ifArgEnd = sourceString.IndexOf(TL_POSTFIX, ifArgStart, StringComparison.Ordinal);

                // A missing "##}" or an empty argument ends the pass and leaves the remaining
                // markers in the text.
                if (ifArgEnd < 0 || ifArgEnd == ifArgStart)
                    return;

                string ifArg = source.ToString(ifArgStart, ifArgEnd - ifArgStart);

                // evaluate if
                bool evaluateResult = EvaluateCondition(ifArg);

                int elsePos = sourceString.IndexOf(TL_ELSE, valueStartPos, StringComparison.Ordinal);
                // An ELSE belongs to this block only if it lies before the ENDIF and before any
                // nested IF.
                bool hasElse = elsePos > 0 && (elsePos < nestedIfPos || nestedIfPos == -1) && elsePos < endifPos;

                string result;
                // Picks the text between "##}" and ELSE/ENDIF when true, after ELSE when false;
                // "{##IF A##}x{##ELSE##}y{##ENDIF##}" with A defined yields "x".
                if (evaluateResult)
                    result = source.ToString(ifArgEnd + TL_POSTFIX.Length, (hasElse ? elsePos : endifPos) - ifArgEnd - TL_POSTFIX.Length);
                else if (hasElse)
                    result = source.ToString(elsePos + TL_ELSE.Length, endifPos - elsePos - TL_ELSE.Length);
                else
                    result = string.Empty;
                
                // The span covers the whole block up to the ENDIF marker. It also swallows the
                // line break (CRLF or LF) right after it, so no blank line is left behind.
                int whole = (endifPos + TL_ENDIF.Length) - (ifPos) + LineBreakLength(sourceString, endifPos + TL_ENDIF.Length);

                // Drops one leading line break so the marker's own line leaves no blank line.
                if (!string.IsNullOrEmpty(result))
                    result = result.Substring(LineBreakLength(result, 0));

                // Replace swaps every copy of this exact block text in the whole string, so
                // identical blocks are resolved together.
                source.Replace(source.ToString(ifPos, whole), result, 0, sourceStringLength);
            }
        }

        /// <summary>
        /// Repeats the body of each FOREACH block once per item and splices the result in place of
        /// the block. pos carries over between rounds, so scanning resumes where the last block
        /// stood.
        /// </summary>
        private void UnwrapLoops(StringBuilder source, int startPosition)
        {
            int pos = startPosition;

            while (true)
            {
                string sourceString = source.ToString();

                pos = sourceString.IndexOf(TL_FOREACH, pos, StringComparison.Ordinal);
                
                if (pos < 0)
                    return;

                int valueStartPos = pos + TL_FOREACH.Length + TL_POSTFIX.Length;
                int nextedLoopPos = sourceString.IndexOf(TL_FOREACH, valueStartPos, StringComparison.Ordinal);
                int endloopPos = sourceString.IndexOf(TL_ENDLOOP, valueStartPos, StringComparison.Ordinal);

                if (endloopPos < 0)
                    return;

                // A FOREACH inside another FOREACH ends the pass, leaving both blocks as text.
                if (endloopPos > nextedLoopPos && nextedLoopPos > -1)
                    return;

                int sourceStringLength = sourceString.Length;
                int posIterator = pos + TL_FOREACH.Length;
                while (!(posIterator >= sourceStringLength || sourceString[posIterator] != ' ')) posIterator++;

                int loopArgStart = posIterator;
                int loopArgEnd = sourceString.IndexOf(TL_POSTFIX, loopArgStart, StringComparison.Ordinal);

                if (loopArgEnd < 0 || loopArgEnd == loopArgStart)
                    return;

                string loopArg = source.ToString(loopArgStart, loopArgEnd - loopArgStart);
                string loopItemDefinition = source.ToString(loopArgEnd + TL_POSTFIX.Length, endloopPos - loopArgEnd - TL_POSTFIX.Length);

                int whole = endloopPos + TL_ENDLOOP.Length - pos + LineBreakLength(sourceString, endloopPos + TL_ENDLOOP.Length);

                if (!string.IsNullOrEmpty(loopItemDefinition))
                    loopItemDefinition = loopItemDefinition.Substring(LineBreakLength(loopItemDefinition, 0));

                StringBuilder result = new StringBuilder(1024);
                
                string s = null;
                // The argument is a replacement key whose value is split on "||" with empty items
                // dropped. With {"ITEM": "a||b"} and body "X=ITEM;", the output is "X=a;X=b;". A
                // missing key or a null map removes the block.
                if (fReplacements != null)
                    fReplacements.TryGetValue(loopArg, out s);
                string[] strings = s != null ? s.Split(new[] { TL_SEPARATOR }, StringSplitOptions.RemoveEmptyEntries) : null;
                for (int iIterator = 0; iIterator != (strings != null ? strings.Length : 0); iIterator++)
                {
                    result.Append(loopItemDefinition.Replace(loopArg, strings[iIterator]));
                }

                source.Replace(source.ToString(pos, whole), result.ToString(), 0, sourceStringLength);
            }
        }
        
        /// <summary>
        /// Replaces every occurrence of each key by its value, one key at a time in the
        /// dictionary's enumeration order.
        /// </summary>
        private void UnwrapReplacementPlaceholders(StringBuilder source)
        {
            if (fReplacements != null)
            {
                foreach (KeyValuePair<string, string> replacement in fReplacements)
                {
                    source.Replace(replacement.Key, replacement.Value);
                }
            }
        }

        /// <summary>
        /// Turns each "{##IDENTIFIER xxx##}" into the identifier form of xxx. The argument starts
        /// one character after the keyword, skipping the separator, so "{##IDENTIFIER My Form##}"
        /// becomes "My_Form".
        /// </summary>
        private void UnwrapMacroFunctionCalls(StringBuilder source)
        {
            int pos = 0;

            while (true)
            {
                string sourceString = source.ToString();

                pos = sourceString.IndexOf(TL_IDENTIFIER, pos, StringComparison.Ordinal);

                if (pos < 0)
                    return;

                int identifierStartPos = pos + TL_IDENTIFIER.Length + 1;
                // When no "##}" follows, IndexOf gives -1, which becomes -2 here and stops the
                // pass.
                int identifierEndPos = sourceString.IndexOf(TL_POSTFIX, identifierStartPos, StringComparison.Ordinal) - 1;
                if (identifierEndPos < 0)
                    return;

                string simplified = ConvertToIdentifier(source, identifierStartPos, identifierEndPos);

                // The replacement covers the whole marker, including "##}", and is confined to the
                // text from pos onward.
                source = source.Replace(
                    source.ToString(pos, identifierEndPos - pos + 1 + TL_POSTFIX.Length),
                    simplified, pos, sourceString.Length - pos);
            }
        }

        /// <summary>
        /// Length of the line break starting at position: 2 for CRLF, 1 for LF, 0 for none.
        /// Templates come with either, whatever the platform's own line break.
        /// </summary>
        internal static int LineBreakLength(string text, int position)
        {
            // Positions at or past the end give 0 rather than throwing, which callers rely on when
            // a marker ends the text.
            if (position < text.Length && text[position] == '\n')
                return 1;
            if (position + 1 < text.Length && text[position] == '\r' && text[position + 1] == '\n')
                return 2;
            return 0;
        }

        /// <summary>
        /// Private, so instances exist only inside the static Process.
        /// </summary>
        private TemplatePreprocessor(HashSet<string> defines, IDictionary<string, string> replacements)
        {
            fDefines = defines;
            fReplacements = replacements;
        }

        private string Process(string source)
        {
            // Null or empty input is returned unchanged.
            if (string.IsNullOrEmpty(source))
                return source;

            StringBuilder result = new StringBuilder(source);
            UnwrapConditionalStatements(result, 0);
            UnwrapLoops(result, 0);
            UnwrapReplacementPlaceholders(result);
            UnwrapMacroFunctionCalls(result);

            return result.ToString();
        }

        /// <summary>
        /// Creates a fresh instance for each call, so no state carries from one template to the
        /// next.
        /// </summary>
        public static string Process(string source, HashSet<string> defines, IDictionary<string, string> replacements)
        {
            return new TemplatePreprocessor(defines, replacements).Process(source);
        }
    }
}
