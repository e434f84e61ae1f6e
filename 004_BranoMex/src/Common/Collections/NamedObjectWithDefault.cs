/*
 * A named object whose Default flag is coordinated by an optional IDefaultChangeNotification
 * owner, which clears any other default when this one is set.
 */
namespace BranoMex.Common.Collections
{
  using BranoMex.Common;
  using BranoMex.Common.Xml;

  public class NamedObjectWithDefault : NamedObject, IObjectWithDefault
  {
    #region Private Fields

    private bool fDefault;
    private IDefaultChangeNotification fDefaultChangeNotification;

    #endregion

    #region Public Properties

    public virtual bool Default
    {
      set 
      {
        // Setting true while an owner is attached and not already changing lets the owner clear
        // the old default first. The owner's nested set of this item only stores the flag, because
        // Changing is true. Setting false never notifies, so the owner can be left without a
        // default.
        if (value == Default) return;

        if (value && DefaultChangeNotification != null && !DefaultChangeNotification.Changing)
        {
          DefaultChangeNotification.SetDefaultItem(this);
        }
        fDefault = value;
      }
      get { return fDefault; }
    }

    [XmlSkip]
    public virtual IDefaultChangeNotification DefaultChangeNotification
    {
      get { return fDefaultChangeNotification; }
      set
      {
        if (value == fDefaultChangeNotification) return;

        // The flag is dropped before the owner is swapped, so restoring it afterwards runs through
        // the new owner's SetDefaultItem.
        bool wasDefault = Default;
        Default = false;

        fDefaultChangeNotification = value;

        if (wasDefault)
        {
          Default = true;
        }
      }
    }

    #endregion

    #region Construction / Destruction

    public NamedObjectWithDefault() { }

    /// <summary>
    /// The cast throws InvalidCastException if notification does not also implement
    /// INameChangeNotification. A null passes.
    /// </summary>
    public NamedObjectWithDefault(string name, IDefaultChangeNotification notification) : base(name, (INameChangeNotification)notification)
    {
      DefaultChangeNotification = notification;
    }
 
    #endregion
  }
}
