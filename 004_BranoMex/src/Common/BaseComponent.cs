namespace BranoMex
{
  using System.ComponentModel;

  /// <summary>
  /// Common base of the product's components. Both constructors call InitializeInstance, so
  /// descendants set up their state in one place.
  /// </summary>
  public class BaseComponent : Component
  {
    public BaseComponent()
    {
      InitializeInstance();
    }

    public BaseComponent(IContainer container)
    {
      if (container != null)
        container.Add(this);
      InitializeInstance();
    }

    protected virtual void InitializeInstance()
    {
    }

    protected new bool DesignMode
    {
      get { return base.DesignMode; }
    }
  }
}
