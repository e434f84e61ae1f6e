using System.ComponentModel;
using BranoMex.SDK;
using Xunit;

namespace BranoMex.Tests.Sdk
{
  /// <summary>
  /// No key exists for this type, so the LicenseManager.Validate call in the constructor must
  /// throw.
  /// </summary>
  [LicenseProvider(typeof(ROLicenseProvider))]
  public class UnlicensedComponent : Component
  {
    public UnlicensedComponent()
    {
      LicenseManager.Validate(typeof(UnlicensedComponent), this);
    }
  }

  public class LicenseTests
  {
    [Fact]
    public void ProviderRefusesATypeWithoutAKey()
    {
      Assert.Throws<LicenseException>(() => new UnlicensedComponent());
      // With allowExceptions false the provider returns null instead of throwing.
      Assert.Null(new ROLicenseProvider().GetLicense(LicenseManager.CurrentContext, typeof(UnlicensedComponent), null, false));
    }
  }
}
