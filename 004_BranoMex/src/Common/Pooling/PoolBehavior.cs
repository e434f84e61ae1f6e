namespace BranoMex.Common.Pooling
{
  public enum PoolBehavior 
  {
    Wait, 
    RaiseError,
    IgnoreAndReturn
  }
  
  public interface IObjectPool<TItem>
  {
    int Resize(int aNewSize, 
    #if !SILVER
    [System.Runtime.InteropServices.DefaultParameterValueAttribute(true)]
    #endif                     
    bool ResetMaxPoolSize);
    void Clear();
    TItem AcquireInstance(); 
    void ReleaseInstance(TItem anItem);  
  }

  /// <summary>
  /// A pool that creates its instances itself (named by ObjectPool; callers use no member of it).
  /// </summary>
  public interface ITypedObjectPool<TItem>
  {
  }
}
