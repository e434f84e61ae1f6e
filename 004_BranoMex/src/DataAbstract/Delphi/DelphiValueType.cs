/*
 * Each value is written as one byte ahead of its payload, and the implicit values run 0 to 21 in
 * declaration order.
 */
namespace BranoMex.DataAbstract.Delphi
{
  public enum DelphiValueType
  {
    vaNull,
    vaList,
    vaInt8,
    vaInt16,
    vaInt32,
    vaExtended,
    vaString,
    vaIdent,
    vaFalse,
    vaTrue,
    vaBinary,
    vaSet,
    vaLString,
    vaNil,
    vaCollection,
    vaSingle,
    vaCurrency,
    vaDate,
    vaWString,
    vaInt64,
    vaUTF8String,
    vaDouble
  }
}
