using System.CodeDom;

namespace BranoMex.SDK.Rodl.CodeGen
{
  /// <summary>
  /// CodeGen_Intf is a code generator that will create an interface declaration
  /// and implementation of a complete RODL file, without any logic and 
  /// without an implementation class.
  /// </summary>
  public class CodeGen_Intf : CodeGen
  {
    /// <inheritdoc />
    public override CodeCompileUnit GenerateCompileUnit(RodlLibrary library, string targetNamespace, bool fullFeatureSetSupport, bool awaitSupport)
    {
      // The base overload always generates the full unit; definitionOnly stays false here and can
      // be set only by calling the five-argument overload directly.
      return this.GenerateCompileUnit(library, targetNamespace, fullFeatureSetSupport, awaitSupport, false);
    }

    /// <summary>
    /// Takes a RODL Library and generates an instance of a CodeCompileUnit, that represents
    /// the RODL library (classes, enums, etc).
    /// </summary>
    /// <param name="library">The RODL library that should be converted to code.</param>
    /// <param name="targetNamespace">The name of the namespace into which all the new
    /// generated objects should be placed.</param>
    /// <param name="fullFeatureSetSupport">Whether you want to generate for full support for all RO features</param>
    /// <param name="awaitSupport">When set to true, the library's RODL declaration\Settings\Await value is ignored and all
    /// async calls are set to AsyncCallType.Await instead.</param>
    /// <param name="definitionOnly">If set to true, only Service and Message declarations are generated, omitting everything else</param>
    /// <returns>A CodeCompileUnit with the generated code</returns>
    public CodeCompileUnit GenerateCompileUnit(RodlLibrary library, string targetNamespace, bool fullFeatureSetSupport, bool awaitSupport, bool definitionOnly)
    {
      // Intf is the only generator that receives awaitSupport, which replaces the library's Await
      // setting for async calls.
      RodlIntfCodeProvider oProvider = new RodlIntfCodeProvider(library, targetNamespace, fullFeatureSetSupport, awaitSupport, definitionOnly);
      return oProvider.GenerateCompileUnit();
    }
  }
}
