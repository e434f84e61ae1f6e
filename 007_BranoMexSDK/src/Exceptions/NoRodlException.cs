using System;
using System.Reflection;

namespace BranoMex.SDK.Exceptions
{
  /// <summary>
  /// Exception thrown when RODL resource is missing
  /// </summary>
  public class NoRodlException : Exception
  {
    /// <summary>
    /// Exception thrown when RODL resource is missing for a given assembly
    /// </summary>
    /// <param name="assembly">Assembly where it expected to find RODL resource</param>
    public NoRodlException(Assembly assembly) :
      base(assembly != null ? string.Format("Assembly {0} does not contain a RODL resource.", assembly.ToString()) : "Application does not contain a RODL resource.")
    {
    }

    /// <summary>
    /// Exception thrown when RODL for an application was missing
    /// </summary>
    public NoRodlException()
      : this(null)
    {
    }
  }
}
