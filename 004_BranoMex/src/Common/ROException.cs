/*
 * Base exception whose params overload builds its message with string.Format.
 */
namespace BranoMex.Common
{
  using System;
  using System.Runtime.Serialization;

  using BranoMex.SDK;

  public class ROException : Exception
  {
    #region Construction / Destruction

    protected ROException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    public ROException(string message) : base(message) { }
    /// <summary>
    /// A call with only a message binds to the non-params overload, so braces stay literal there.
    /// Here, unmatched placeholders throw FormatException.
    /// </summary>
    public ROException(string message, params object[] args) : base(string.Format(message, args)) { }

    #endregion
  }
}
