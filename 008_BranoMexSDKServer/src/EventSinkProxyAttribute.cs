/*
 * Attribute with a settable name and event sink type, both null until assigned. It has no
 * AttributeUsage, so language defaults apply.
 */
using System;

namespace BranoMex.SDK.Server
{
  public class EventSinkProxyAttribute : Attribute
  {
    public EventSinkProxyAttribute()
    {
    }

    #region Properties

    public string Name
    {
      get { return fName; }
      set { fName = value; }
    }

    public Type EventSink
    {
      get { return fEventSink; }
      set { fEventSink = value; }
    }

    #endregion

    #region Fields

    private string fName;
    private Type fEventSink;

    #endregion
  }
}
