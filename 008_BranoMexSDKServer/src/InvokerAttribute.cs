/*
 * Attribute storing a settable service class type, null until assigned.
 */
using System;

namespace BranoMex.SDK.Server
{
  public class InvokerAttribute : Attribute
  {
    #region Properties

    public Type ServiceClass
    {
      get { return fClass; }
      set { fClass = value; }
    }

    #endregion

    #region Constructors

    public InvokerAttribute()
    { }

    #endregion

    #region Fields

    private Type fClass;

    #endregion
  }
}
