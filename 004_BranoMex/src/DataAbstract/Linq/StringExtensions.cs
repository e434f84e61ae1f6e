/*
 * Ordinal, case-sensitive string comparisons written as extension methods, where null compares
 * equal to null and sorts before any string. Like has a body that always throws when called
 * directly, so it is only usable inside query expressions.
 */
using System;
using System.Linq.Expressions;

namespace BranoMex.DataAbstract.Linq
{
  public static class StringExtensions
  {
    public static Boolean IsEqualTo(this String @this, String value)
    {
      return string.Equals(@this, value, StringComparison.Ordinal);
    }

    public static Boolean IsNotEqualTo(this String @this, String value)
    {
      return !string.Equals(@this, value, StringComparison.Ordinal);
    }

    /// <summary>
    /// Ordinal comparison uses UTF-16 code units, so "a".IsGreaterThan("B") is true: 'a' is 97 and
    /// 'B' is 66.
    /// </summary>
    public static Boolean IsGreaterThan(this String @this, String value)
    {
      return string.Compare(@this, value, StringComparison.Ordinal) > 0;
    }

    public static Boolean IsGreaterThanOrEqualTo(this String @this, String value)
    {
      return string.Compare(@this, value, StringComparison.Ordinal) >= 0;
    }


    public static Boolean IsLessThan(this String @this, String value)
    {
      return string.Compare(@this, value, StringComparison.Ordinal) < 0;
    }

    public static Boolean IsLessThanOrEqualTo(this String @this, String value)
    {
      return string.Compare(@this, value, StringComparison.Ordinal) <= 0;
    }

    public static Boolean Like(this String @this, String value)
    {
      throw new Exception("Like method is designed for linq statements only and cannot be used with usual String");
    }
  }
}
