using System;
using System.IO;
using System.Net;
using System.Text;
using BranoMex.SDK;
using BranoMex.SDK.Server;
using BranoMex.SDK.Types;
using BranoMex.Tests.Server;
using Xunit;

namespace BranoMex.Tests.Sdk
{
  [Collection("Network server")]
  public class XmlRpcMessageTests
  {
    [Fact]
    public void XmlRpcMessageCarriesEveryScalarArrayStructAndBinary()
    {
      var sent = new XmlRpcMessage();
      MessageRoundTripTests.WriteAll(sent);
      MessageRoundTripTests.ReadAll(MessageRoundTripTests.RoundTrip(sent));
    }

    [Fact]
    public void XmlRpcFaultIsRaisedAsItsExceptionTypeAndUnknownTypesAsServerException()
    {
      var sent = new XmlRpcMessage();
      sent.InitializeExceptionMessage(null, "OrderService", "Place", new OrderNotFoundException("no order 7", false));
      var ex = Assert.Throws<OrderNotFoundException>(() => MessageRoundTripTests.RoundTrip(sent));
      Assert.EndsWith("no order 7", ex.Message);

      sent = new XmlRpcMessage();
      // The colon in the text checks that the fault message is not split at ": ".
      sent.InitializeExceptionMessage(null, "OrderService", "Place", new InvalidOperationException("bad: worse"));
      var unknown = Assert.Throws<ServerException>(() => MessageRoundTripTests.RoundTrip(sent));
      Assert.Equal("InvalidOperationException", unknown.OriginalExceptionClassName);
      Assert.EndsWith("bad: worse", unknown.Message);
    }

    /// <summary>
    /// A NetworkServer serving XML-RPC over HTTP answers 007's client channel, passes the service's
    /// exception on as a fault, and answers a call written as the XML-RPC specification shows it.
    /// </summary>
    [Fact]
    public void NetworkServerAnswersXmlRpcCallsAndFaults()
    {
      MessageRoundTripTests.ServerAnswersSumAndSendsTheServiceException(
        new ServerMessageConfiguration(ServerMessageType.XmlRpc, 0, false, SoapMode.Auto), () => new XmlRpcMessage(), url =>
      {
        var request = (HttpWebRequest)WebRequest.Create(url);
        request.Method = "POST";
        request.ContentType = "text/xml";
        // XML-RPC allows both <int> and <i4> for integers, and the request uses one of each. The
        // sum is 40 + 2 = 42.
        var body = Encoding.UTF8.GetBytes("<?xml version=\"1.0\"?>\n<methodCall>\n  <methodName>CalcService.Sum</methodName>\n  <params>\n" +
          "    <param><value><int>40</int></value></param>\n    <param><value><i4>2</i4></value></param>\n  </params>\n</methodCall>\n");
        using (var stream = request.GetRequestStream())
          stream.Write(body, 0, body.Length);
        using (var response = (HttpWebResponse)request.GetResponse())
        using (var reader = new StreamReader(response.GetResponseStream()))
        {
          Assert.StartsWith("text/xml", response.ContentType);
          // The server answers with the <i4> tag.
          Assert.Contains("<methodResponse><params><param><value><i4>42</i4></value></param></params></methodResponse>", reader.ReadToEnd());
        }
      });
    }
  }
}
