using System;

namespace BranoMex.SDK.Server
{
  /// <summary>
  /// The service method attribute
  /// </summary>
  [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
  public class ServiceMethodAttribute : Attribute
  {
    #region Constructors

    /// <summary>
    /// A null name means the method name is used.
    /// </summary>
    public ServiceMethodAttribute()
    {
      fName = null;
    }

    #endregion

    #region Properties

    /// <summary>
    /// The custom name for the service method. Default is the method name.
    /// </summary>
    public string Name
    {
      get { return fName; }
      set { fName = value; }
    }

    #endregion

    #region Fields

    private string fName;

    #endregion
  }
}
