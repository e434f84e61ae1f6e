using System.CodeDom;

namespace BranoMex.SDK.Rodl.CodeGen
{
  /// <summary>
  /// CodeGen_Impl is a code generator that will create an abstract implementation 
  /// class called &lt;library name>Impl, that can then be inherited by the
  /// real implementation class of the Remoting Library later on.
  /// </summary>
  public class CodeGen_Impl : CodeGen
  {
    /// <inheritdoc />
    public override CodeCompileUnit GenerateCompileUnit(RodlLibrary library, string targetNamespace, bool fullFeatureSetSupport, bool awaitSupport)
    {
      // awaitSupport is not passed to the provider, so it has no effect on Impl generation.
      RodlImplCodeProvider oProvider = new RodlImplCodeProvider(library, targetNamespace, fullFeatureSetSupport);
      return oProvider.GenerateCompileUnit();
    }

    /// <summary>
    /// Takes a RODL Service and generates an instance of a CodeCompileUnit, that represents
    /// the RODL library (classes, enums, etc).
    /// </summary>
    /// <param name="service">The RODL service within the library to convert. It should not matter if the service is
    /// from the library or not, but best consistency would be gained by not using another service's settings.</param>
    public CodeCompileUnit GenerateCompileUnit(RodlService service, string targetNamespace, bool fullFeatureSetSupport)
    {
      // The owner library supplies the library-wide settings, while code is generated only for the
      // given service; if the service comes from another library, that library's settings are
      // used.
      RodlImplCodeProvider oProvider = new RodlImplCodeProvider(service.OwnerLibrary, service, targetNamespace, fullFeatureSetSupport);
      return oProvider.GenerateCompileUnit();
    }
  }
}
