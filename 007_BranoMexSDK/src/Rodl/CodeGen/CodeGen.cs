using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.IO;

namespace BranoMex.SDK.Rodl.CodeGen
{
  /// <summary>
  /// Abstract base class representing all types of code generators that can 
  /// generate any language from a BranoMex RODL file. It's only purpose
  /// is to share some helper methods.
  /// </summary>
  public abstract class CodeGen
  {
    /// <summary>
    /// Writed a code generator CodeCompileUnit to a stream. 
    /// </summary>
    public static void WriteToStreamWriter(CodeCompileUnit unit, CodeDomProvider provider, TextWriter writer)
    {
      CodeGeneratorOptions cg_options = new CodeGeneratorOptions();
      cg_options.BracingStyle = "Block";
      cg_options.BlankLinesBetweenMembers = false;

      // Both "pas" and ".pas" are accepted because a provider's FileExtension may or may not carry
      // the leading dot; only these providers get a two-space indent, others keep the default
      // indent.
      if ((provider.FileExtension == "pas") || (provider.FileExtension == ".pas"))
        cg_options.IndentString = "  ";

      // The IndentedTextWriter also uses a two-space tab string, and disposing it disposes the
      // wrapped writer too.
      using (IndentedTextWriter itw = new IndentedTextWriter(writer, "  "))
      {
        provider.GenerateCodeFromCompileUnit(unit, itw, cg_options);
        // Flush before the using block ends so buffered output reaches the underlying writer
        // before it is disposed.
        itw.Flush();
      }
    }

    /// <summary>
    /// Writes a code generator compile unit to a file.
    /// </summary>
    public static void WriteToFile(CodeCompileUnit unit, CodeDomProvider provider, string fileName)
    {
      // Passing false overwrites any existing file instead of appending to it.
      using (StreamWriter sw = new StreamWriter(fileName, false))
      {
        WriteToStreamWriter(unit, provider, sw);
      }
    }

    /// <summary>
    /// Converts a CodeGenerator compile unit to a string.
    /// </summary>
    public static string WriteToString(CodeCompileUnit unit, CodeDomProvider provider)
    {
      using (StringWriter sw = new StringWriter())
      {
        WriteToStreamWriter(unit, provider, sw);
        // Read the text before disposal; after the using block ends the writer is gone.
        return sw.ToString();
      }
    }

    /// <summary>
    /// Reads a RODL file, directly converts it to the source code of the given language
    /// and returns the result.
    /// </summary>
    /// <param name="fileName">The RODL file to read</param>
    /// <param name="targetNamespace">The target namespace for the generated code</param>
    /// <param name="providerAssembly">The fully qualified name of the assembly you wish the 
    /// generator to search for it's provider class - ie "pas_test, Version=4.1.1.0, Culture=neutral, PublicKeyToken=2a68a8f3e8955d09" </param>
    /// <param name="providerClass">The provider class in the specified assembly, need not be public - ie: "org.branomex.pas.Test"</param>
    public string RodlFileToString(string fileName, string targetNamespace, string providerAssembly, string providerClass, bool fullFeatureSetSupport, bool awaitSupport)
    {
      // CreateInstance returns an ObjectHandle; Unwrap gives the provider object, and the cast
      // throws InvalidCastException if the class is not a CodeDomProvider.
      CodeDomProvider oProvider = (CodeDomProvider)System.Activator.CreateInstance(providerAssembly, providerClass).Unwrap();
      return RodlFileToString(fileName, targetNamespace, oProvider, fullFeatureSetSupport, awaitSupport);
    }

    /// <summary>
    /// Reads a RODL file, directly converts it to the source code of the given language
    /// and returns the result.
    /// </summary>
    /// <param name="fileName">The RODL file to read</param>
    /// <param name="targetNamespace">The target namespace for the generated code</param>
    /// <param name="provider">An instance of a CodeDomProvider that represents the language you wish to generate.</param>
    public string RodlFileToString(string fileName, string targetNamespace, CodeDomProvider provider, bool fullFeatureSetSupport, bool awaitSupport)
    {
      // The RODL file is parsed here, so file or format errors surface before any code is
      // generated.
      RodlLibrary oLibrary = new RodlLibrary(fileName);
      CodeCompileUnit unit = this.GenerateCompileUnit(oLibrary, targetNamespace, fullFeatureSetSupport, awaitSupport);

      // These options match WriteToStreamWriter, but without the Pascal indent rule or the
      // IndentedTextWriter wrapper, so the output can differ for "pas" providers.
      CodeGeneratorOptions cg_options = new CodeGeneratorOptions();
      cg_options.BracingStyle = "Block";
      cg_options.BlankLinesBetweenMembers = false;
      using (StringWriter sw = new StringWriter())
      {
        provider.GenerateCodeFromCompileUnit(unit, sw, cg_options);
        sw.Flush();
        return sw.ToString();
      }
    }

    /// <summary>
    /// Takes a RODL Library and generates an instance of a CodeCompileUnit, that represents
    /// the RODL library (classes, enums, etc).
    /// </summary>
    /// <remarks>This is the abastract method that must be overridden by a child class, in
    /// order to produce a working code generator.</remarks>
    /// <param name="library">The RODL library that should be converted to code.</param>
    /// <param name="targetNamespace">The name of the namespace into which all the new
    /// generated objects should be placed.</param>
    /// <param name="fullFeatureSetSupport">Whether you want to generate for full support for all RO features</param>
    /// <param name="awaitSupport">When set to true, the library's RODL declaration\Settings\Await value is ignored and all
    /// async calls are set to AsyncCallType.Await instead.</param>
    public abstract CodeCompileUnit GenerateCompileUnit(RodlLibrary library, string targetNamespace, bool fullFeatureSetSupport, bool awaitSupport);

  }
}
