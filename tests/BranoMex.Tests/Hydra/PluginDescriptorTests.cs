using System;
using System.IO;
using System.Runtime.InteropServices;
using BranoMex.Hydra;
using BranoMex.Hydra.CrossPlatform;
using BranoMex.Hydra.Internal;
using Xunit;

namespace BranoMex.Tests.Hydra
{
  [Guid("D2CED020-3216-4CF5-9870-D998948009E7")]
  public interface ITestBase { }

  [Guid("8830AC7B-1BEF-4DD8-81E9-8B23905DEDDA")]
  public interface ITestDerived : ITestBase { }

  /// <summary>
  /// There are two Plugin attributes, and the descriptor must take the name and user data of the
  /// one that sets Name.
  /// </summary>
  [Plugin(UserData = "skipped")]
  [Plugin(Name = "Named", UserData = "data")]
  public class NamedTestPlugin : IPlugin, ITestDerived { }

  public class PlainTestPlugin : IPlugin { }

  public class PluginDescriptorTests
  {
    [Fact]
    public void DescriptorTakesNameFromAttributeAndAnswersInheritedInterfaceIds()
    {
      var named = new InternalPluginDescriptor(typeof(NamedTestPlugin));
      Assert.Equal("Named", named.Name);
      Assert.Equal("data", named.UserData);
      // The type check matches the short class name only, not the full name.
      Assert.True(named.CheckPluginType("NamedTestPlugin"));
      Assert.False(named.CheckPluginType(typeof(NamedTestPlugin).FullName));
      Guid baseId = typeof(ITestBase).GUID, derivedId = typeof(ITestDerived).GUID;
      Guid otherId = typeof(IHYCrossPlatformVisualPlugin).GUID;
      // The interface check also answers for the GUID of the base interface of ITestDerived.
      Assert.True(named.CheckPluginInterface(ref baseId));
      Assert.True(named.CheckPluginInterface(ref derivedId));
      Assert.False(named.CheckPluginInterface(ref otherId));
      Assert.IsType<NamedTestPlugin>(named.CreateInstance());

      var plain = new InternalPluginDescriptor(typeof(PlainTestPlugin));
      // Without an attribute, the name is the class name and the user data is empty.
      Assert.Equal("PlainTestPlugin", plain.Name);
      Assert.Equal("", plain.UserData);
    }

    [Fact]
    public void PluginServicesNumbersInstancesFromOne()
    {
      // A fresh domain starts the ID counter at 1 whatever else this process has taken. Its base
      // folder is the test assembly's folder so that the domain can load it.
      AppDomain domain = AppDomain.CreateDomain("hydra-ids", null,
        new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(new Uri(typeof(PluginDescriptorTests).Assembly.CodeBase).LocalPath) });
      try
      {
        domain.DoCallBack(TakeTwoIds);
        Assert.Equal("1,2", domain.GetData("ids"));
      }
      finally
      {
        AppDomain.Unload(domain);
      }
    }

    private static void TakeTwoIds()
    {
      // DoCallBack runs this in the other domain, so the result comes back through domain data.
      AppDomain.CurrentDomain.SetData("ids", PluginServices.GetNextID() + "," + PluginServices.GetNextID());
    }
  }
}
