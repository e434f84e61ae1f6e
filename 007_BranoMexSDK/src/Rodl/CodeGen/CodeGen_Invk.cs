/*
 * Builds invoker code for a RODL library through a RodlInvkCodeProvider.
 */
using System.CodeDom;

namespace BranoMex.SDK.Rodl.CodeGen
{
  public class CodeGen_Invk : CodeGen
  {
    /// <inheritdoc />
    public override CodeCompileUnit GenerateCompileUnit(RodlLibrary library, string targetNamespace, bool fullFeatureSetSupport, bool awaitSupport)
    {
      // The awaitSupport flag is not passed to the provider.
      RodlInvkCodeProvider oProvider = new RodlInvkCodeProvider(library, targetNamespace, fullFeatureSetSupport);
      return oProvider.GenerateCompileUnit();
    }
  }
}
