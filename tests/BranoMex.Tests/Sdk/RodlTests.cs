using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BranoMex.SDK.Rodl;
using Xunit;

namespace BranoMex.Tests.Sdk
{
  public class RodlTests
  {
    /// <summary>
    /// The sample holds every kind of entity: a public and a Private service, an event sink, a
    /// struct, an enum, an array and an exception. Place uses every parameter flag. CodeGenTests
    /// depends on these names.
    /// </summary>
    internal const string Sample = @"<?xml version=""1.0""?>
<Library Name=""Shop"" UID=""{1D3E3B3A-0000-4000-8000-000000000001}"" Namespace=""Shop.Api"">
  <Services>
    <Service Name=""OrderService"" UID=""{1D3E3B3A-0000-4000-8000-000000000002}"">
      <Interfaces><Interface Name=""Default"" UID=""{1D3E3B3A-0000-4000-8000-000000000003}""><Operations>
        <Operation Name=""Place"" UID=""{1D3E3B3A-0000-4000-8000-000000000004}""><Parameters>
          <Parameter Name=""Order"" DataType=""Order"" Flag=""In""/>
          <Parameter Name=""Lines"" DataType=""LineArray"" Flag=""In""/>
          <Parameter Name=""Note"" DataType=""Utf8String"" Flag=""InOut""/>
          <Parameter Name=""Id"" DataType=""Integer"" Flag=""Out""/>
          <Parameter Name=""Result"" DataType=""Boolean"" Flag=""Result""/>
        </Parameters></Operation>
      </Operations></Interface></Interfaces>
    </Service>
    <Service Name=""AdminService"" UID=""{1D3E3B3A-0000-4000-8000-000000000005}"" Private=""1"">
      <Interfaces><Interface Name=""Default"" UID=""{1D3E3B3A-0000-4000-8000-000000000006}""><Operations>
        <Operation Name=""Reset"" UID=""{1D3E3B3A-0000-4000-8000-000000000007}""><Parameters>
          <Parameter Name=""Data"" DataType=""Binary"" Flag=""In""/>
        </Parameters></Operation>
      </Operations></Interface></Interfaces>
    </Service>
  </Services>
  <EventSinks>
    <EventSink Name=""OrderEvents"" UID=""{1D3E3B3A-0000-4000-8000-00000000000A}"">
      <Interfaces><Interface Name=""Default"" UID=""{1D3E3B3A-0000-4000-8000-00000000000B}""><Operations>
        <Operation Name=""OrderPlaced"" UID=""{1D3E3B3A-0000-4000-8000-00000000000C}""><Parameters>
          <Parameter Name=""Id"" DataType=""Integer"" Flag=""In""/>
        </Parameters></Operation>
      </Operations></Interface></Interfaces>
    </EventSink>
  </EventSinks>
  <Structs>
    <Struct Name=""Order"" UID=""{1D3E3B3A-0000-4000-8000-000000000008}""><Elements>
      <Element Name=""Customer"" DataType=""WideString""/>
      <Element Name=""Total"" DataType=""Currency""/>
      <Element Name=""State"" DataType=""OrderState""/>
      <Element Name=""When"" DataType=""DateTime""/>
    </Elements></Struct>
  </Structs>
  <Enums>
    <Enum Name=""OrderState"" UID=""{1D3E3B3A-0000-4000-8000-000000000009}""><EnumValues>
      <EnumValue Name=""Open""/><EnumValue Name=""Closed""/>
    </EnumValues></Enum>
  </Enums>
  <Arrays>
    <Array Name=""LineArray"" UID=""{1D3E3B3A-0000-4000-8000-00000000000D}""><ElementType DataType=""Integer""/></Array>
  </Arrays>
  <Exceptions>
    <Exception Name=""OrderRejected"" UID=""{1D3E3B3A-0000-4000-8000-00000000000E}""><Elements>
      <Element Name=""Reason"" DataType=""Utf8String""/>
    </Elements></Exception>
  </Exceptions>
</Library>";

    static RodlLibrary Load(string text)
    {
      return new RodlLibrary(new MemoryStream(Encoding.UTF8.GetBytes(text)));
    }

    [Fact]
    public void XmlRodlLoadsValidatesAndSurvivesJsonAndXmlRoundTrips()
    {
      var library = Load(Sample);
      var errors = new List<ValidationError>();
      library.Validate(errors);
      Assert.Empty(errors);
      // The Result parameter is found through Result, the out parameter "Id" through Items.
      var place = ((RodlService)library.FindEntity("OrderService")).DefaultInterface.FindOperation("Place");
      Assert.Equal("Boolean", place.Result.DataType);
      Assert.Equal(ParamFlags.Out, ((RodlParameter)place.Items.FindEntity("Id")).ParamFlag);

      string xml = library.ToXmlString();
      string json = library.ToJsonString();
      var fromJson = new RodlLibrary();
      fromJson.LoadFromJsonString(json);
      // Each format is compared only with its own reload, never XML against JSON.
      Assert.Equal(json, fromJson.ToJsonString());
      Assert.Equal(xml, Load(xml).ToXmlString());
      Assert.True(((RodlService)fromJson.FindEntity("AdminService")).Private);
      // Order has 4 elements and OrderState has 2 values.
      Assert.Equal(4, ((RodlStruct)fromJson.FindEntity("Order")).Count);
      Assert.Equal(2, ((RodlEnum)fromJson.FindEntity("OrderState")).Count);
      // Place counts 5, including the Result parameter.
      Assert.Equal(5, ((RodlService)fromJson.FindEntity("OrderService")).DefaultInterface.FindOperation("Place").Count);
    }

    [Fact]
    public void InvalidRodlReportsItsErrors()
    {
      // The first replacement gives State the unknown type "Missing". The second renames the array
      // LineArray to "Order", so its name clashes with the struct. The match includes " UID", so
      // only the Name attribute changes, not the parameter's DataType.
      var library = Load(Sample.Replace("DataType=\"OrderState\"", "DataType=\"Missing\"").Replace("\"LineArray\" UID", "\"Order\" UID"));
      var errors = new List<ValidationError>();
      library.Validate(errors);
      Assert.Contains(errors, e => e.ErrorType == ValidationErrorType.DataTypeNotValid && e.RodlEntity.Name == "State");
      Assert.Contains(errors, e => e.ErrorType == ValidationErrorType.NameNotUnique);
    }

    [Fact]
    public void ConversionDropsPrivateServices()
    {
      // With the last argument true, the converted library no longer contains AdminService, the
      // Private service.
      var stream = RodlConverter.Convert(new MemoryStream(Encoding.UTF8.GetBytes(Sample)), null, true);
      var library = new RodlLibrary(stream);
      Assert.NotNull(library.FindEntity("OrderService"));
      Assert.Null(library.FindEntity("AdminService"));

      // Asked for JSON, RemovePrivateServices returns a library in JSON format.
      library = new RodlLibrary(RodlConverter.RemovePrivateServices(new MemoryStream(Encoding.UTF8.GetBytes(Sample)), RodlFormat.Json));
      Assert.Equal(RodlFormat.Json, library.Format);
      Assert.Null(library.FindEntity("AdminService"));
    }
  }
}
