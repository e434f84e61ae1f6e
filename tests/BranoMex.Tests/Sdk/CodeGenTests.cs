using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Text;
using BranoMex.SDK;
using BranoMex.SDK.Rodl;
using BranoMex.SDK.Rodl.CodeGen;
using Microsoft.CSharp;
using Xunit;

namespace BranoMex.Tests.Sdk
{
  public class CodeGenTests
  {
    /// <summary>
    /// Compiles the sources against System, System.Xml and the given references. Callers only look
    /// at errors, so warnings never fail a test.
    /// </summary>
    static CompilerResults Compile(string[] references, params string[] sources)
    {
      // Path.GetTempFileName creates an empty file, so ".dll" is appended to write the assembly to
      // a separate path on disk instead of in memory.
      var options = new CompilerParameters(new[] { "System.dll", "System.Xml.dll" }.Concat(references).ToArray()) { GenerateInMemory = false, OutputAssembly = Path.GetTempFileName() + ".dll" };
      return new CSharpCodeProvider().CompileAssemblyFromSource(options, sources);
    }

    [Fact]
    public void GeneratedCodeFromRodlCompiles()
    {
      var file = Path.GetTempFileName();
      File.WriteAllText(file, RodlTests.Sample);
      var provider = new CSharpCodeProvider();
      string intf = new CodeGen_Intf().RodlFileToString(file, "Shop.Api", provider, true, false);
      string invk = new CodeGen_Invk().RodlFileToString(file, "Shop.Api", provider, true, false);
      string impl = new CodeGen_Impl().RodlFileToString(file, "Shop.Api", provider, true, false);
      Assert.Contains("class OrderService_Proxy", intf);
      Assert.Contains("Invoke_Place", invk);
      Assert.Contains("class OrderService", impl);

      string sdk = typeof(IMessage).Assembly.Location;
      // The interface file has to compile on its own against the SDK assembly alone.
      var results = Compile(new[] { sdk }, intf);
      Assert.Empty(results.Errors.Cast<CompilerError>().Where(e => !e.IsWarning).Select(e => e.ToString()));

      // The invoker and skeleton build on the server assembly (008).
      string server = typeof(BranoMex.SDK.Server.ServerMessageType).Assembly.Location;
      // The three files compile together, because the invoker and the skeleton use the types
      // declared in the interface file.
      results = Compile(new[] { sdk, server }, intf, invk, impl);
      Assert.Empty(results.Errors.Cast<CompilerError>().Where(e => !e.IsWarning).Select(e => e.ToString()));
    }

    [Fact]
    public void GeneratedProxyCompilesWhenTheResultIsNamedLikeAnOutParameter()
    {
      // A JSON RODL keeps a result named like an out parameter.
      var library = new RodlLibrary(new MemoryStream(Encoding.UTF8.GetBytes(RodlTests.Sample)));
      ((RodlService)library.FindEntity("OrderService")).DefaultInterface.FindOperation("Place").Result.Name = "Id";
      var file = Path.GetTempFileName();
      File.WriteAllText(file, library.ToJsonString());
      string intf = new CodeGen_Intf().RodlFileToString(file, "Shop.Api", new CSharpCodeProvider(), true, false);
      // Even with the clash, the End method still returns the Boolean result.
      Assert.Contains("bool EndPlace", intf);

      var results = Compile(new[] { typeof(IMessage).Assembly.Location }, intf);
      Assert.Empty(results.Errors.Cast<CompilerError>().Where(e => !e.IsWarning).Select(e => e.ToString()));
    }
  }
}
