using System.ComponentModel;
using System.Runtime.Serialization;
using BranoMex.DataAbstract;
using Xunit;

namespace BranoMex.Tests.DataAbstract
{
  public class RemoteDataAdapterTests
  {
    [Fact]
    public void AdapterRefusesToConstructWithoutALicenceKey()
    {
      Assert.Throws<LicenseException>(() => new RemoteDataAdapter("http://127.0.0.1:8099/bin"));
    }

    [Fact]
    public void AdapterWithoutServiceOrUrlReportsItsSettings()
    {
      // Begins behind the licence check: the instance is made without running its constructor.
      var adapter = (RemoteDataAdapter)FormatterServices.GetUninitializedObject(typeof(RemoteDataAdapter));
      var error = Assert.Throws<DACommunicationException>(() => adapter.ReadSchema(false));
      Assert.Contains("TargetUri is not set", error.Message);
    }
  }
}
