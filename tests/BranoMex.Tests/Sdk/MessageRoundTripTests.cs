using System;
using System.IO;
using System.Xml;
using BranoMex.SDK;
using BranoMex.SDK.Exceptions;
using BranoMex.SDK.Server;
using BranoMex.Tests.Server;
using BranoMex.SDK.Types;
using Xunit;

namespace BranoMex.Tests.Sdk
{
  public class Point3 : ComplexType
  {
    public int X { get; set; }
    public string Name { get; set; }
    public DateTime When { get; set; }
  }

  public class OrderNotFoundException : ServerException
  {
    public OrderNotFoundException(string message, bool fromServer) : base(message, fromServer) { }
  }

  public class MessageRoundTripTests
  {
    /// <summary>
    /// The 123 milliseconds check that each format keeps sub-second precision.
    /// </summary>
    static readonly DateTime When = new DateTime(2024, 5, 6, 7, 8, 9, 123);
    static readonly Guid Id = new Guid("0f8fad5b-d9cb-469f-a165-70867728950e");

    /// <summary>
    /// Writes one value of every kind. ReadAll reads the same names in the same order, so a value
    /// added here must also be added there.
    /// </summary>
    internal static void WriteAll(IMessage m)
    {
      // The channel is null because the message is only streamed, never dispatched.
      m.InitializeRequestMessage(null, "Lib", "OrderService", "Place");
      m.WriteInt32("i", -42);
      // 1L << 40 is 1,099,511,627,776, outside the Int32 range, so a value cut to 32 bits would
      // show.
      m.WriteInt64("l", 1L << 40);
      m.WriteDouble("d", 2.5);
      // Currency is checked with exactly four decimal places.
      m.WriteCurrency("c", 12.3456m);
      // These are the 29 digits of decimal.MaxValue with a scale of 3, which tests both full
      // precision and the scale.
      m.WriteDecimal("m", 79228162514264337593543950.335m);
      m.WriteBoolean("b", true);
      m.WriteDateTime("t", When);
      m.WriteGuid("g", Id);
      m.WriteAnsiString("a", "ansi");
      // Non-ASCII characters make the wide and UTF-8 encodings differ from ANSI.
      m.WriteWideString("w", "wide \u00e9");
      m.WriteUtf8String("u", "utf8 \u20ac");
      m.WriteVariant("v", 7);
      // A null nullable value must come back as null, not 0.
      m.WriteNullableInt32("ni", null);
      m.WriteNullableDateTime("nt", When);
      m.WriteEnum("e", DayOfWeek.Friday);
      var doc = new XmlDocument(); doc.LoadXml("<r a=\"1\"><c/></r>");
      m.WriteXml("x", doc.DocumentElement);
      m.Write("arr", new[] { 1, 2, 3 }, typeof(int[]), StreamingFormat.Default);
      m.Write("p", new Point3 { X = 5, Name = "five", When = When }, typeof(Point3), StreamingFormat.Default);
      m.Write("bin", new Binary(new byte[] { 0, 1, 255 }), typeof(Binary), StreamingFormat.Default);
      m.Write("xs", new XsDateTime { DateTime = When, TimeZoneOffset = 60 }, typeof(XsDateTime), StreamingFormat.Default);
      m.FinalizeMessage();
    }

    internal static void ReadAll(IMessage m)
    {
      Assert.Equal("OrderService", m.InterfaceName);
      Assert.Equal("Place", m.MessageName);
      Assert.Equal(-42, m.ReadInt32("i"));
      Assert.Equal(1L << 40, m.ReadInt64("l"));
      Assert.Equal(2.5, m.ReadDouble("d"));
      Assert.Equal(12.3456m, m.ReadCurrency("c"));
      Assert.Equal(79228162514264337593543950.335m, m.ReadDecimal("m"));
      Assert.True(m.ReadBoolean("b"));
      Assert.Equal(When, m.ReadDateTime("t"));
      Assert.Equal(Id, m.ReadGuid("g"));
      Assert.Equal("ansi", m.ReadAnsiString("a"));
      Assert.Equal("wide \u00e9", m.ReadWideString("w"));
      Assert.Equal("utf8 \u20ac", m.ReadUtf8String("u"));
      Assert.Equal(7, m.ReadVariant("v"));
      Assert.Null(m.ReadNullableInt32("ni"));
      Assert.Equal(When, m.ReadNullableDateTime("nt"));
      Assert.Equal(DayOfWeek.Friday, (DayOfWeek)m.ReadEnum("e", typeof(DayOfWeek)));
      // XmlDocument's OuterXml writes an empty element with a space before "/>".
      Assert.Equal("<r a=\"1\"><c /></r>", m.ReadXml("x").OuterXml);
      Assert.Equal(new[] { 1, 2, 3 }, (int[])m.Read("arr", typeof(int[]), StreamingFormat.Default));
      var p = (Point3)m.Read("p", typeof(Point3), StreamingFormat.Default);
      Assert.Equal(5, p.X); Assert.Equal("five", p.Name); Assert.Equal(When, p.When);
      Assert.Equal(new byte[] { 0, 1, 255 }, ((Binary)m.Read("bin", typeof(Binary), StreamingFormat.Default)).ToArray());
      var xs = (XsDateTime)m.Read("xs", typeof(XsDateTime), StreamingFormat.Default);
      Assert.Equal(When, xs.DateTime); Assert.Equal(60, xs.TimeZoneOffset);
    }

    /// <summary>
    /// An in-process NetworkServer over HTTP serving the message answers CalcService.Sum called
    /// through 007's HTTP client channel with a new message, and passes the service's exception on;
    /// then more gets the message's URL.
    /// </summary>
    internal static void ServerAnswersSumAndSendsTheServiceException(ServerMessageConfiguration serverMessage, Func<IMessage> newMessage, Action<string> more = null)
    {
      // The server is stopped in the finally block, so the port is freed even when an assertion
      // fails.
      var port = ServerTestHelpers.FreePort();
      var configuration = new NetworkServerConfiguration();
      configuration.ServerChannel.ChannelType = ServerChannelType.Http;
      configuration.ServerChannel.Port = port;
      configuration.ServerMessages.Add(serverMessage);
      var server = new NetworkServer();
      server.SetupServer(configuration);
      server.Start();
      try
      {
        // The path is the dispatcher name of the message type, the one the server registers for
        // it.
        var url = "http://127.0.0.1:" + port + "/" + newMessage().DefaultDispatcherName;
        Func<int, IMessage> sum = a =>
        {
          // Each call uses a new message and channel, because Dispatch leaves the reply in the
          // message.
          var message = newMessage();
          var channel = new IpHttpClientChannel { TargetUrl = url };
          message.InitializeRequestMessage(channel, "CalcLibrary", "CalcService", "Sum");
          message.WriteInt32("A", a);
          message.WriteInt32("B", 3);
          message.FinalizeMessage();
          channel.Dispatch(message);
          return message;
        };
        Assert.Equal(5, sum(2).ReadInt32("Result"));
        // A negative A makes CalcService throw. Only the text is compared, since the exception
        // type the client raises can differ between formats.
        var ex = Assert.ThrowsAny<Exception>(() => sum(-1));
        Assert.Contains("Only positive numbers are summed.", ex.Message);
        if (more != null)
          more(url);
      }
      finally
      {
        server.Stop();
      }
    }

    /// <summary>
    /// Streams the message and reads it into a fresh T, so nothing is carried over in memory from
    /// the sender. Position must be reset to 0, or the read starts at the end of the stream.
    /// </summary>
    internal static T RoundTrip<T>(T sent) where T : IMessage, new()
    {
      var stream = new MemoryStream();
      sent.WriteToStream(stream);
      stream.Position = 0;
      var received = new T();
      received.ReadFromStream(stream);
      return received;
    }

    [Fact]
    public void BinMessageCarriesEveryScalarArrayStructAndBinary()
    {
      var sent = new BinMessage();
      WriteAll(sent);
      ReadAll(RoundTrip(sent));
    }

    [Fact]
    public void CompressedBinMessageReadsBackEqual()
    {
      // A threshold of 1 byte forces compression on every message.
      var sent = new BinMessage { MinSizeForCompression = 1 };
      WriteAll(sent);
      ReadAll(RoundTrip(sent));
    }

    [Fact]
    public void JsonMessageCarriesEveryScalarArrayStructAndBinary()
    {
      var sent = new JsonMessage();
      WriteAll(sent);
      ReadAll(RoundTrip(sent));
    }

    [Fact]
    public void BsonMessageCarriesEveryScalarArrayStructAndBinary()
    {
      var sent = new BsonMessage();
      WriteAll(sent);
      ReadAll(RoundTrip(sent));
    }

    [Fact]
    public void VariantStreamingFormatReadsBackWhatItWrote()
    {
      var sent = new BinMessage();
      sent.InitializeRequestMessage(null, "Lib", "OrderService", "Place");
      sent.Write("s", "text", typeof(string), StreamingFormat.Variant);
      sent.Write("i", 7, typeof(int), StreamingFormat.Variant);
      sent.FinalizeMessage();
      var received = RoundTrip(sent);
      Assert.Equal("text", received.Read("s", typeof(string), StreamingFormat.Variant));
      Assert.Equal(7, received.Read("i", typeof(int), StreamingFormat.Variant));
    }

    [Fact]
    public void BsonReplyCarriesTheIdOfItsRequest()
    {
      // The Id set on the request must survive the read, and the response built on the received
      // message must keep it.
      var request = new BsonMessage { Id = "7" };
      request.InitializeRequestMessage(null, "Lib", "OrderService", "Place");
      request.FinalizeMessage();
      var received = RoundTrip(request);
      Assert.Equal("7", received.Id);

      received.InitializeResponseMessage(null, "OrderService", "PlaceResponse");
      received.WriteInt32("Result", 1);
      received.FinalizeMessage();
      Assert.Equal("7", RoundTrip(received).Id);
    }

    [Fact]
    public void BsonExceptionMessageIsRaisedAsItsExceptionType()
    {
      var sent = new BsonMessage { SendExtendedException = true };
      sent.InitializeExceptionMessage(null, "OrderService", "Place", new OrderNotFoundException("no order 7", false));
      // The exception is raised by ReadFromStream inside RoundTrip, while the exception message is
      // being read.
      var ex = Assert.Throws<OrderNotFoundException>(() => RoundTrip(sent));
      // EndsWith allows for text placed before the original message.
      Assert.EndsWith("no order 7", ex.Message);
    }

    [Fact]
    public void AesEnvelopeUnwrapsWithTheRightKeyOnly()
    {
      var sent = new BinMessage();
      sent.Envelopes.Add(new AesEncryptionEnvelope("secret"));
      WriteAll(sent);
      var stream = new MemoryStream();
      sent.WriteToStream(stream);
      var data = stream.ToArray();
      // HasEnvelope recognizes the wrapped data from its raw bytes alone.
      Assert.True(Message.HasEnvelope(data));

      var received = new BinMessage();
      received.Envelopes.Add(new AesEncryptionEnvelope("secret"));
      received.ReadFromStream(new MemoryStream(data));
      ReadAll(received);

      var wrongKey = new BinMessage();
      wrongKey.Envelopes.Add(new AesEncryptionEnvelope("guess"));
      // Both a wrong key and a message with no envelope must fail to read the data.
      Assert.ThrowsAny<Exception>(() => wrongKey.ReadFromStream(new MemoryStream(data)));
      Assert.ThrowsAny<Exception>(() => new BinMessage().ReadFromStream(new MemoryStream(data)));
    }

    [Fact]
    public void BinExceptionMessageIsRaisedAsItsExceptionType()
    {
      var sent = new BinMessage();
      sent.InitializeExceptionMessage(null, "OrderService", "Place", new OrderNotFoundException("no order 7", false));
      var ex = Assert.Throws<OrderNotFoundException>(() => RoundTrip(sent));
      Assert.EndsWith("no order 7", ex.Message);
      // FromServer was false when sent, but the receiving side sets it to true.
      Assert.True(ex.FromServer);
    }

    [Fact]
    public void JsonExceptionMessageIsRaisedAsItsExceptionTypeAndUnknownTypesAsServerException()
    {
      var sent = new JsonMessage();
      sent.InitializeExceptionMessage(null, "OrderService", "Place", new OrderNotFoundException("no order 7", false));
      Assert.Throws<OrderNotFoundException>(() => RoundTrip(sent));

      sent = new JsonMessage();
      sent.InitializeExceptionMessage(null, "OrderService", "Place", new InvalidOperationException("bad"));
      var ex = Assert.Throws<ServerException>(() => RoundTrip(sent));
      // An exception class the client does not know arrives as ServerException, with the original
      // class name kept.
      Assert.Equal("InvalidOperationException", ex.OriginalExceptionClassName);
    }

    [Fact]
    public void JsonRequestWithoutParamsIsAcceptedWithIndexedParameters()
    {
      // The request has no "params" member. With indexed parameters on, the read still succeeds
      // and remapping one name must not throw.
      var received = new JsonMessage { IndexedParametersSupport = true };
      received.ReadFromStream(new MemoryStream(System.Text.Encoding.UTF8.GetBytes("{\"method\":\"OrderService.Ping\",\"id\":\"1\"}")));
      Assert.Equal("Ping", received.MessageName);
      ((IMessage)received).RemapParameters(new[] { "A" });
    }

    [Fact]
    public void JsonResponseWithoutWrapResultCarriesTheResultAlone()
    {
      // WrapResult is left at its default here, and the result is still read back under "Result".
      var sent = new JsonMessage();
      sent.InitializeResponseMessage(null, "OrderService", "PlaceResponse");
      sent.Write("Result", new Point3 { X = 1, Name = "one" }, typeof(Point3), StreamingFormat.Default);
      var received = RoundTrip(sent);
      Assert.Equal(MessageType.Response, received.MessageType);
      Assert.Equal("one", ((Point3)received.Read("Result", typeof(Point3), StreamingFormat.Default)).Name);
    }
  }
}
