/*
 * Copies a named object. Clone builds a new instance and fills it through the virtual CloneFrom,
 * which copies Name.
 */
namespace BranoMex.Common.Collections
{
  using System;

  using BranoMex.Common;

  public class CloneableNamedObject : NamedObject, ICloneable
  {
    #region Protected Methods

    /// <summary>
    /// Casts source, so a source that is not a CloneableNamedObject throws InvalidCastException.
    /// </summary>
    protected virtual void CloneFrom(object source)
    {
      Name = ((CloneableNamedObject)source).Name;
    }
    
    #endregion

    #region Public Methods

    /// <summary>
    /// Always creates the base type, so a subclass that does not override Clone gets back a plain
    /// CloneableNamedObject.
    /// </summary>
    public virtual object Clone()
    {
      CloneableNamedObject result = new CloneableNamedObject();
      result.CloneFrom(this);
      return result;
    }

    #endregion
    
    #region Construction / Destruction

    public CloneableNamedObject() { }
    public CloneableNamedObject(string name, INameChangeNotification notification = null) : base(name, notification) { }
    #endregion
  }
}
