using System;
using System.Text;

namespace BranoMex.SDK.Helpers {
  /// <summary>
  /// Utility class to manipulate Strings
  /// </summary>
  public static class StringHelpers {


    /// <summary>
    /// Enforces a correct syntax on the provided identifier by replacing disallowed characters by an underscore character ("_")
    /// </summary>
    /// <param name="identifier">the identifier to clear</param>
    /// <returns>the cleaned up identifier</returns>
    /// <remarks>valid chars are digits (not in 1st position), lowercase and uppercase chars, dot and underscore</remarks>
    public static string ClearIdentifier(string identifier) {
      return ClearIdentifier(identifier, true);
    }

    /// <summary>
    /// Enforces a correct syntax on the provided identifier by replacing disallowed characters 
    /// by an underscore character ("_"); allowDots parameters controls whether dot characters are considered valid or not
    /// </summary>
    /// <param name="identifier">the identifier to clear</param>
    /// <param name="allowDots">a boolean that controls whether dots (".") are considered as valid character or not.</param>
    /// <returns>the cleaned up identifier</returns>
    /// <remarks>valid chars are digits (not in 1st position), lowercase and uppercase chars, dot and underscore</remarks>
    public static string ClearIdentifier(string identifier, bool allowDots) {
      if (String.IsNullOrEmpty(identifier))
        return identifier;

      StringBuilder sb;

      // identifiers must not begin with a digit,
      // so such identifiers get prefixed with an underscore

      char first = identifier[0];
      // Only a leading digit gets the underscore prefix; other leading characters are handled by
      // the replacement loop below.
      if ((first >= '0' && first <= '9')) {
        sb = new StringBuilder("_");
        sb.Append(identifier);
      }
      else {
        sb = new StringBuilder(identifier);
      }


      // then remove offending chars. Note that we're using indexing rather
      // than iterator since we're modifying the underlying StringBuilder

      for (int i = 0; i < sb.Length; ++i) {
        char c = sb[i];
        if (c >= '0' && c <= '9') {
          // OK, continue
          continue;
        }
        // Only ASCII letters pass, so accented or other non-ASCII letters are replaced as well.
        if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z')) {
          // OK, continue
          continue;
        }
        if (c == '_') {
          // OK, continue
          continue;
        }
        if (allowDots && (c == '.')) {
          continue;
        }

        // we get there if the above tests failed, 
        // meaning this char is disallowed
        sb[i] = '_';
      }

      return sb.ToString();
    }


    /// <summary>
    /// Splits a string with the syntax "name&lt;delimiter&gt;value", and returns the corresponding name and value values.
    /// Delimiter can be any character.
    /// </summary>
    /// <param name="source">the string to split</param>
    /// <param name="delimiter">the delimiter character (eg. ":" or "=" or "&amp;")</param>
    /// <param name="name">the extracted name</param>
    /// <param name="value">the extracted value</param>
    /// <remarks>The function does not trim any chars (like "\s" for example), as sticking to this "minimalistic"
    /// journey is simpler and more flexible for the caller</remarks>
    public static void SplitNameValuePair(string source, Char delimiter, out string name, out string value) {
      // Both outputs are set to empty first, so a null or empty source returns empty strings
      // without throwing.
      name = "";
      value = "";
      if (String.IsNullOrEmpty(source))
        return;

      // The split happens at the first delimiter; later delimiters stay in the value, so "a=b=c"
      // gives "a" and "b=c".
      int pos = source.IndexOf(delimiter);
      if (pos < 0)
        throw (new FormatException("Cannot split provided string as name/value pair:" + source));
      name = source.Substring(0, pos);
      value = source.Substring(pos + 1);
    }

    /// <summary>
    /// Takes a string in Camel case, like noWay and returns no-way.
    /// </summary>
    /// <param name="value"></param>
    /// <returns>the converted string</returns>
    public static string ConvertCamelCaseToDashCase(string value) {
      // "AVeryLongString" becomes a-very-long-string

      if (String.IsNullOrEmpty(value))
        return value;

      StringBuilder b = new StringBuilder();
      // The first character never gets a dash, even if it is uppercase, so output never starts
      // with "-".
      b.Append(value[0]);
      for (int i = 1; i < value.Length; i++) {
        char c = value[i];
        // Each uppercase letter gets its own dash, so "ABC" becomes "a-b-c" rather than "abc".
        if (Char.IsUpper(c)) {
          b.Append('-');
        }
        b.Append(c);
      }

      value = b.ToString();
      return value.ToLowerInvariant();
    }
  }
}
