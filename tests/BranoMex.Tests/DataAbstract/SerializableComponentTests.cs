using System.Collections.Generic;
using System.ComponentModel;
using BranoMex.Common;
using BranoMex.Common.Json;
using BranoMex.Common.Xml;
using Xunit;

namespace BranoMex.Tests.DataAbstract
{
  public class SerializableComponentTests
  {
    public enum Mode { Off, Slow, Fast }

    public class Endpoint
    {
      public string Host { get; set; }
      public int Port { get; set; }
    }

    [XmlListOptions(typeof(Endpoint))]
    public class EndpointList : List<Endpoint> { }

    [XmlRename("Settings")]
    public class Settings : SerializableComponent
    {
      public string Title { get; set; }
      public int Retries { get; set; }
      [DefaultValue(true)]
      public bool Enabled { get; set; } = true;
      public Mode Mode { get; set; }
      [XmlSkip]
      public string Secret { get; set; }
      public Endpoint Primary { get; } = new Endpoint();
      public EndpointList Backups { get; } = new EndpointList();
      public List<Endpoint> Peers { get; } = new List<Endpoint>();
    }

    static Settings Make()
    {
      var settings = new Settings { Title = "Main", Retries = 3, Enabled = false, Mode = Mode.Fast, Secret = "x" };
      settings.Primary.Host = "127.0.0.1";
      settings.Primary.Port = 8099;
      settings.Backups.Add(new Endpoint { Host = "b1", Port = 1 });
      settings.Backups.Add(new Endpoint { Host = "b2", Port = 2 });
      settings.Peers.Add(new Endpoint { Host = "p1", Port = 3 });
      return settings;
    }

    static void AssertLoaded(Settings loaded)
    {
      Assert.Equal("Main", loaded.Title);
      Assert.Equal(3, loaded.Retries);
      Assert.False(loaded.Enabled);
      Assert.Equal(Mode.Fast, loaded.Mode);
      Assert.Null(loaded.Secret);
      Assert.Equal(8099, loaded.Primary.Port);
      Assert.Equal(new[] { "b1", "b2" }, loaded.Backups.ConvertAll(b => b.Host).ToArray());
      Assert.Equal(2, loaded.Backups[1].Port);
      Assert.Equal("p1", Assert.Single(loaded.Peers).Host);
    }

    [Theory]
    [InlineData(SerializableFormat.Xml, "<Settings")]
    [InlineData(SerializableFormat.Json, "{")]
    public void ComponentIsSavedAndLoadedBack(SerializableFormat format, string start)
    {
      var settings = Make();
      settings.FileFormat = format;
      string text = settings.SaveToString().TrimStart('\uFEFF');
      Assert.Contains(start, text);
      Assert.DoesNotContain("Secret", text);

      var loaded = new Settings();
      loaded.LoadFromString(text);
      Assert.Equal(format, loaded.FileFormat);
      AssertLoaded(loaded);
    }

    public class Typed : SerializableComponent
    {
      [JsonValueMap("low=L,high=H")]
      public string Level { get; set; }
      [JsonValueMap("1=one,2=two")]
      public int Count { get; set; }
      [JsonValueMap("True=yes,False=no")]
      public bool Flag { get; set; }
      public double Ratio { get; set; }
      public long Big { get; set; }
      public decimal Price { get; set; }
      public int? Limit { get; set; }
      [DefaultValue(5)]
      public int Tries { get; set; } = 5;
    }

    public class Ring : SerializableComponent
    {
      public IEnumerable<Endpoint> Nodes
      {
        get { yield return new Endpoint { Host = "n1", Port = 1 }; yield return null; }
      }
    }

    static T SaveAndLoad<T>(T saved, string expected) where T : SerializableComponent, new()
    {
      saved.FileFormat = SerializableFormat.Json;
      string text = saved.SaveToString();
      Assert.Contains(expected, text);
      var loaded = new T();
      loaded.LoadFromString(text);
      return loaded;
    }

    [Fact]
    public void MappedValuesAreMappedBackOnLoad()
    {
      var loaded = SaveAndLoad(new Typed { Level = "high", Count = 2, Flag = true }, "\"two\"");
      Assert.Equal("high", loaded.Level);
      Assert.Equal(2, loaded.Count);
      Assert.True(loaded.Flag);
    }

    [Fact]
    public void WrittenNumbersAreReadBack()
    {
      var loaded = SaveAndLoad(new Typed { Ratio = 2.5, Big = 5000000000L, Price = 12.34m, Limit = 7, Tries = 0 }, "5000000000");
      Assert.Equal(2.5, loaded.Ratio);
      Assert.Equal(5000000000L, loaded.Big);
      Assert.Equal(12.34m, loaded.Price);
      Assert.Equal(7, loaded.Limit);
      Assert.Equal(0, loaded.Tries);
    }

    [Fact]
    public void IteratorCollectionsAreWritten()
    {
      SaveAndLoad(new Ring(), "\"n1\"");
    }

    [Fact]
    public void UnknownFormatIsRefused()
    {
      Assert.Throws<BranoMex.SDK.Exceptions.SerializerException>(() => new Settings().LoadFromString("Title=Main"));
    }
  }
}
