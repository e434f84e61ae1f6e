using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization;
using BranoMex.Hydra;
using BranoMex.Hydra.Internal;
using Xunit;

namespace BranoMex.Tests.Hydra
{
  [LicenseProvider(typeof(ROLicenseProvider))]
  public class LicensedTestPlugin : IPlugin { }

  [LicenseProvider(typeof(ROLicenseProvider))]
  public class LicensedTestComponent { }

  public class LicenceTests
  {
    [Fact]
    public void LicensedTypeWithoutKeyIsRefused()
    {
      // A fresh application domain: the check asks every loaded assembly for a key, and a dynamic
      // assembly that other tests leave behind makes it show a message box.
      AppDomain domain = AppDomain.CreateDomain("hydra-licence", null,
        new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(new Uri(typeof(LicenceTests).Assembly.CodeBase).LocalPath) });
      try
      {
        domain.DoCallBack(Check);
        Assert.Equal("refused,refused,invalid", domain.GetData("result"));
      }
      finally
      {
        AppDomain.Unload(domain);
      }
    }

    private static void Check()
    {
      // Instances made without a constructor: the check itself is what runs here. A plug-in looks
      // only in its own assembly, other types also ask the context and every loaded assembly.
      object plugin = FormatterServices.GetUninitializedObject(typeof(LicensedTestPlugin));
      object component = FormatterServices.GetUninitializedObject(typeof(LicensedTestComponent));
      string result = Refused(() => LicenseManager.Validate(typeof(LicensedTestPlugin), plugin)) + ","
        + Refused(() => LicenseManager.Validate(typeof(LicensedTestComponent), component)) + ","
        + (LicenseManager.IsValid(typeof(LicensedTestPlugin), plugin, out License license) || license != null ? "valid" : "invalid");
      AppDomain.CurrentDomain.SetData("result", result);
    }

    private static string Refused(Action check)
    {
      try { check(); return "granted"; }
      catch (LicenseException) { return "refused"; }
    }
  }
}
