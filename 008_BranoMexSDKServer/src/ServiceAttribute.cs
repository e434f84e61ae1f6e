/*
 * Describes a service class: a name, a ServiceId, and optional invoker and activator types.
 * IsCodeFirstService starts true. Assigning InvokerClass or ActivatorClass turns it false, unless
 * IsCodeFirstService was set explicitly, which then wins whatever order the named arguments are
 * applied in.
 */
using System;

namespace BranoMex.SDK.Server
{
  /// <summary>
  /// Specifies the Service pattern.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
  public class ServiceAttribute : Attribute
  {
    public ServiceAttribute()
    {
      _isCodeFirstService = true;
      _isExplicitlySetProperty = false;
    }
    #region Properties

    /// <summary>
    /// The name for the service.
    /// </summary>
    public string Name
    {
      get { return fName; }
      set { fName = value; }
    }

    /// <summary>
    /// The namespace associated with the service.
    /// </summary>
    public string ServiceId
    {
      get { return fServiceId; }
      set { fServiceId = value; }
    }

    public Type InvokerClass
    {
      get { return _invokerClass; }
      set
      {
        _invokerClass = value;
        SetCodeFirstServiceFlag(false);
      }
    }

    public Type ActivatorClass
    {
      get { return _activatorClass; }
      set
      {
        _activatorClass = value;
        SetCodeFirstServiceFlag(false);
      }
    }

    public Boolean IsCodeFirstService
    {
      get { return _isCodeFirstService; }
      set
      {
        _isCodeFirstService = value;
        // From here on, assigning InvokerClass or ActivatorClass no longer changes the flag.
        _isExplicitlySetProperty = true;
      }
    }

    private void SetCodeFirstServiceFlag(Boolean value)
    {
      // Example: InvokerClass alone gives false. InvokerClass together with IsCodeFirstService =
      // true stays true, in either order.
      if (!_isExplicitlySetProperty)
        _isCodeFirstService = value;
    }

    #endregion

    #region Fields

    private string fName;
    private string fServiceId;
    private Type _invokerClass;
    private Type _activatorClass;
    private Boolean _isCodeFirstService;
    private Boolean _isExplicitlySetProperty;

    #endregion
  }
}
