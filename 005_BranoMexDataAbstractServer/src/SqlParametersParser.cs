using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using BranoMex.SDK.Helpers;

namespace BranoMex.DataAbstract.Server
{
  [SuppressMessage("ReSharper", "ConvertIfToOrExpression")]
  public class SqlParametersParser
  {
    /// <summary>
    /// Number marks a parameter written inside TOP(...), which SetDefaultParameterValues replaces
    /// with 1; Null covers every other position and gets NULL.
    /// </summary>
    internal enum DefaultValue
    {
      Null,
      Number
    }

    internal struct ParameterInfo
    {
      public readonly string Name;
      /// <summary>
      /// StartPosition points at the parameter symbol and Length includes it, so the pair spans the
      /// whole token in the source.
      /// </summary>
      public readonly int StartPosition;
      public readonly int Length;
      public readonly DefaultValue DefaultValue;

      internal ParameterInfo(string name, int startPosition, int length, DefaultValue defaultValue)
      {
        Name = name;
        StartPosition = startPosition;
        Length = length;
        DefaultValue = defaultValue;
      }
    }

    private IList<ParameterInfo> ExtractParameters(string source, char parameterSymbol, char[] quoteSymbols, char textDelimiter)
    {
      // Quoted names are recognized only when exactly two quote characters are given, opening then
      // closing; a null array or any other length turns quoting off.
      bool useQuoteSymbols = (quoteSymbols?.Length == 2);

      IList<ParameterInfo> parameters = new List<ParameterInfo>();
      int i = 0;
      char prev = '\0';
      while (i < source.Length)
      {
        char ch = source[i++];
        // Check for strings
        if (ch == textDelimiter)
        {
          while ((i < source.Length) && (source[i] != textDelimiter))
          {
            i++;
          }

          i++;
          // prev is reset after strings and comments so their last character cannot pair with the
          // next one into a comment opener.
          prev = '\0';
        }
        else if ((prev == '-') && (ch == '-'))
        { // comment string
          // A -- comment runs to the end of the line.
          while ((i < source.Length) && (source[i] != '\n') && (source[i] != '\r'))
          {
            i++;
          }

          i++;
          prev = '\0';
        } // C/C++ comments
        else if ((prev == '/') && (ch == '*'))
        {
          char prevChar = '\0';
          while (i < source.Length)
          {
            char tmpChar = source[i++];
            if ((prevChar == '*') && (tmpChar == '/'))
            {
              break;
            }

            prevChar = tmpChar;
          }

          prev = '\0';
        }
        else
        {
          if (ch == parameterSymbol)
          {
            // Name characters are ASCII letters, digits and underscore; the name ends before the
            // first other character, at a closing quote (which is included), or at the end of the
            // text.
            int paramStart = i - 1; // including @
            int paramEnd = -1;
            bool needClosingQuote = false; // if true, param can't contain quote symbols since useQuoteSymbols is true
            for (int j = paramStart + 1; j < source.Length; j++)
            {
              char curChar = source[j];
              if (useQuoteSymbols && !needClosingQuote && (curChar == quoteSymbols[0]))
              { // opening quote found
                needClosingQuote = true; //ignore everything until closing quote symbol
              }
              else if (useQuoteSymbols && (curChar == quoteSymbols[1]))
              { // closing quote found
                paramEnd = j;
                break;
              }
              else if (needClosingQuote)
              {
                // ignore, quote should be opened
              }
              else if (!((curChar == '_') || ((curChar >= 'A') && (curChar <= 'Z')) || ((curChar >= 'a') && (curChar <= 'z')) || ((curChar >= '0') && (curChar <= '9'))))
              {
                paramEnd = j - 1;
                break;
              }
              else if ((j == source.Length - 1))
              {
                paramEnd = j;
                break;
              }
            }

            // paramEnd equals paramStart when the symbol is followed directly by a non-name
            // character, so a lone symbol is no parameter; in x = @id AND, with @ at 4, paramEnd
            // is 6, the length 3 and the name id.
            if (paramEnd > paramStart)
            {
              int paramLen = paramEnd - paramStart + 1;
              string param = source.Substring(paramStart + 1, paramLen - 1);

              parameters.Add(new ParameterInfo(param, paramStart, paramLen, this.GetParameterDefaultValue(source, paramStart)));
              // Scanning resumes after the name, and prev below keeps the symbol itself.
              i = paramEnd + 1;
            }
            else if ((i < source.Length) && (source[i] == parameterSymbol))
            {
              // A doubled symbol (a system variable) is not a parameter.
              i++;
            }
          }

          prev = ch;
        }
      }

      return parameters;
    }

    private DefaultValue GetParameterDefaultValue(string source, int parameterNameStartPosition)
    {
      int i = parameterNameStartPosition - 1;

      // skip whitespaces backward
      while ((i >= 0) && Char.IsWhiteSpace(source[i]))
      {
        i--;
      }

      if ((i < 0) || (source[i] != '('))
      {
        return DefaultValue.Null;
      }

      i--;

      // skip whitespaces backward
      while ((i >= 0) && Char.IsWhiteSpace(source[i]))
      {
        i--;
      }

      // "TOP"
      if (i < 2)
      {
        // Fewer than three characters before the parenthesis cannot spell TOP.
        return DefaultValue.Null;
      }

      int keywordEnd = i;
      i--;

      while ((i >= 0) && Char.IsLetterOrDigit(source[i]))
      {
        i--;
      }

      int keywordStart = i + 1;

      string keyword = source.Substring(keywordStart, keywordEnd - keywordStart + 1);
      return keyword.ToUpperInvariant() == "TOP" ? DefaultValue.Number : DefaultValue.Null;
    }

    public IList<string> GetParameterNames(string sql, char parameterSymbol, char[] quoteSymbols, char textDelimiter, bool caseInsensitive, bool extractUniqueNamesOnly)
    {
      IList<ParameterInfo> foundParameters = ExtractParameters(sql, parameterSymbol, quoteSymbols, textDelimiter);

      IList<string> resultNames = new List<string>(foundParameters.Count);
      // Duplicates are detected with ordinal or ordinal-ignore-case comparison; with
      // extractUniqueNamesOnly the first spelling seen is kept, otherwise every occurrence is
      // listed in text order.
      HashSet<string> haveNames = new HashSet<string>(caseInsensitive ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal);

      if (foundParameters != null)
      {
        foreach (ParameterInfo info in foundParameters)
        {
          string name = info.Name;
          if (!String.IsNullOrEmpty(name) && !(extractUniqueNamesOnly && haveNames.Contains(name)))
          {
            resultNames.Add(name);
            haveNames.Add(name);
          }
        }
      }

      return resultNames;
    }

    public string ReplaceSequentialParameters(string sql, IList<string> parameterNames, char parameterSymbol, char[] quoteSymbols, char textDelimiter, string parameterPlaceholder)
    {
      IList<ParameterInfo> params_ = this.ExtractParameters(sql, parameterSymbol, quoteSymbols, textDelimiter);

      StringBuilder sb = new StringBuilder(sql);
      // Replacement runs from the last parameter back so earlier StartPosition values stay valid
      // as lengths change; with placeholder ?, @a and @bb both become ?, and a and bb are appended
      // to parameterNames in text order.
      for (int i = params_.Count - 1; i >= 0; i--)
      {
        ParameterInfo info = params_[i];
        sb.Remove(info.StartPosition, info.Length);
        sb.Insert(info.StartPosition, parameterPlaceholder);
      }

      for (int i = 0; i < params_.Count; i++)
      {
        parameterNames.Add(params_[i].Name);
      }

      return sb.ToString();
    }

    public string ReplaceParameterSymbol(string sql, char parameterSymbol, char textDelimiter)
    {
      StringBuilder sb = new StringBuilder(sql);
      // Parameters are found by the colon symbol with quoting off, and only the symbol character
      // is overwritten, so :id becomes @id when parameterSymbol is @.
      IList<ParameterInfo> params_ = this.ExtractParameters(sql, ':', new char[0], textDelimiter);
      if (params_ != null)
      {
        foreach (ParameterInfo info in params_)
        {
          sb[info.StartPosition] = parameterSymbol;
        }
      }

      return sb.ToString();
    }

    public string SetDefaultParameterValues(string sql, char parameterSymbol, char[] quoteSymbols, char textDelimiter)
    {
      StringBuilder sb = new StringBuilder(sql);
      IList<ParameterInfo> params_ = this.ExtractParameters(sql, ':', new char[0], textDelimiter);
      // Parameters are again found by the colon symbol and replaced back to front, so :n in
      // TOP(:n) becomes 1 and :id elsewhere becomes NULL.
      for (int i = params_.Count - 1; i >= 0; i--)
      {
        ParameterInfo info = params_[i];

        String defaultValue = (info.DefaultValue != DefaultValue.Null) ? "1" : "NULL";

        sb.Remove(info.StartPosition, info.Length);
        sb.Insert(info.StartPosition, defaultValue);
      }

      return sb.ToString();
    }

    public static string AddPrefix(string name, string prefix)
    {
      if (String.IsNullOrEmpty(name))
      {
        throw new ArgumentException("Parameter name is empty", "name");
      }

      if (null == prefix)
      {
        throw new ArgumentNullException("prefix");
      }

      // A name already starting with the prefix is returned as is; otherwise the prefix is
      // prepended to the name as processed by StringHelpers.ClearIdentifier. Only a one-character
      // prefix can pass the first-character test.
      return name[0].ToString() == prefix ? name : prefix + StringHelpers.ClearIdentifier(name, false);
    }

    public static string RemovePrefix(string name, string prefix)
    {
      if (null == name)
      {
        throw new ArgumentNullException("name");
      }

      if (null == prefix)
      {
        throw new ArgumentNullException("prefix");
      }

      if (name == prefix)
      {
        throw new ArgumentException("Parameter name and Prefix should differ", "name");
      }

      // Only the first character is compared, so the prefix is stripped only when it is a single
      // character equal to name[0], turning @id into id; an empty name or prefix that passed the
      // checks above comes back unchanged.
      if ((!String.IsNullOrEmpty(name) && !String.IsNullOrEmpty(prefix) && name[0].ToString() == prefix) == false)
      {
        return name;
      }

      return name.Substring(1);
    }
  }
}
