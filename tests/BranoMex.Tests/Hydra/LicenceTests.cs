using System.ComponentModel;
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
      // Instances made without a constructor: the check itself is what runs here. A plug-in looks
      // only in its own assembly, other types also ask the context and every loaded assembly.
      object plugin = FormatterServices.GetUninitializedObject(typeof(LicensedTestPlugin));
      object component = FormatterServices.GetUninitializedObject(typeof(LicensedTestComponent));
      Assert.Throws<LicenseException>(() => LicenseManager.Validate(typeof(LicensedTestPlugin), plugin));
      Assert.Throws<LicenseException>(() => LicenseManager.Validate(typeof(LicensedTestComponent), component));
      Assert.False(LicenseManager.IsValid(typeof(LicensedTestPlugin), plugin, out License license));
      Assert.Null(license);
    }
  }
}
