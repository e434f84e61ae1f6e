using System;
using System.Reflection;

namespace BranoMex.SDK.Server
{
  internal sealed class ZeroConfWrapper
  {
    #region Static methods


    #region Type caching

    private static readonly Object fLock = new Object();
    private static Type fZeroConfManagerType; // BranoMex.SDK.ZeroConf.ZeroConfRegistration
    private static PropertyInfo fServerChannelProperty;

    /// <summary>
    /// Picks the loaded BranoMex.SDK.ZeroConf assembly. If several are loaded, it keeps replacing
    /// the choice while the current one's version differs from this assembly's. When none is
    /// loaded, it loads one by this assembly's name with the Name swapped, so the version is kept.
    /// </summary>
    private static void InitZeroConfManagerTypeCache()
    {
      Assembly zcAssembly = null;
      foreach (Assembly assembly in BranoMex.SDK.Helpers.ReflectionHelpers.GetUserAssemblies(false))
      {
        try
        {
          if (assembly.GetName().Name != @"BranoMex.SDK.ZeroConf")
            continue;
          if (zcAssembly == null)
          {
            zcAssembly = assembly;
            continue;
          }
          if (zcAssembly.GetName().Version != typeof(ZeroConfWrapper).Assembly.GetName().Version)
            zcAssembly = assembly;
        }
        catch (Exception)
        { }
      }

      if (zcAssembly == null)
      {
        // try to auto-load
        AssemblyName zcAssemblyName = typeof(ZeroConfWrapper).Assembly.GetName();
        zcAssemblyName.Name = @"BranoMex.SDK.ZeroConf";
        zcAssembly = Assembly.Load(zcAssemblyName);
      }

      // Throws if the type is missing, so the cache is never left half-set with a null type.
      fZeroConfManagerType = zcAssembly.GetType(@"BranoMex.SDK.ZeroConf.ZeroConfRegistration", true, false);

      fServerChannelProperty = fZeroConfManagerType.GetProperty("ServerChannel", typeof(IServerChannel));
    }

    /// <summary>
    /// Double-checked lock: the type cache is built once per process even with concurrent
    /// constructors. Later calls skip the lock.
    /// </summary>
    private static Object CreateZeroConfManager()
    {
      if (fZeroConfManagerType == null)
        lock (fLock)
          if (fZeroConfManagerType == null)
            InitZeroConfManagerTypeCache();
      return Activator.CreateInstance(fZeroConfManagerType);
    }

    #endregion


    #endregion

    #region Constructors

    public ZeroConfWrapper()
    {
      fZeroConfManager = CreateZeroConfManager();
    }

    #endregion

    #region Methods

    /// <summary>
    /// Assigning the channel registers the services, and assigning null in UnregisterServices
    /// removes them.
    /// </summary>
    public void RegisterServices(IServerChannel channel)
    {
      fServerChannelProperty.SetValue(fZeroConfManager, channel, null);
    }

    public void UnregisterServices()
    {
      fServerChannelProperty.SetValue(fZeroConfManager, null, null);
    }

    #endregion

    #region Fields

    private readonly Object fZeroConfManager;

    #endregion
  }
}
