/*
 * Class attribute holding a client channel type. It is fixed by the constructor, since the setter
 * is private.
 */
using System;

namespace BranoMex.SDK.Server
{
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
  public class DefaultClientChannelAttribute : Attribute
  {
    public DefaultClientChannelAttribute(Type clientChannel)
    {
      ClientChannel = clientChannel;
    }

    #region Properties

    public Type ClientChannel
    {
      get { return fClientChannel; }
      private set { fClientChannel = value; }
    }

    #endregion

    #region Fields

    private Type fClientChannel;

    #endregion
  }
}
