using System;
using System.IO;
using System.Net;
using System.Text;
using BranoMex.Tests.Server;
using Xunit;

namespace BranoMex.Tests.HttpApi
{
  /// <summary>
  /// The program with its HttpApiDispatcher on (app.config), called as REST by a plain HTTP client.
  /// </summary>
  public class HttpApiTests : IDisposable
  {
    private readonly ServiceHost fProgram;
    private readonly string fApi;

    public HttpApiTests()
    {
      // Each test starts its own program on a free port, and Dispose stops it.
      var port = ServerTestHelpers.FreePort();
      fProgram = new ServiceHost(ServiceHost.Config("Http", port,
        "    <HttpApiDispatcher enabled=\"true\" path=\"/api/\" name=\"Test API\" version=\"2.1\" host=\"127.0.0.1:" + port + "\" />"));
      fApi = "http://127.0.0.1:" + port + "/api/";
    }

    public void Dispose()
    {
      fProgram.Dispose();
    }

    private static string Send(string method, string url, string json, out HttpStatusCode status)
    {
      var request = (HttpWebRequest)WebRequest.Create(url);
      request.Method = method;
      // The timeout is 10 seconds, so a server that hangs fails the test instead of blocking the
      // run.
      request.Timeout = 10000;
      if (json != null)
      {
        request.ContentType = "application/json";
        var body = Encoding.UTF8.GetBytes(json);
        using (var stream = request.GetRequestStream())
          stream.Write(body, 0, body.Length);
      }
      return ServerTestHelpers.Answer(request, out status);
    }

    [Fact]
    public void ServiceMethodsAnswerRestCallsWithJson()
    {
      HttpStatusCode status;
      var sum = Send("GET", fApi + "calc/sum?a=2&b=3", null, out status);
      Assert.Equal(HttpStatusCode.OK, status);
      // The body is the bare JSON number.
      Assert.Equal("5", sum.Trim());

      var greeting = Send("POST", fApi + "calc/greeting", "{\"name\":\"Ann\",\"times\":2}", out status);
      // A successful POST answers 201 Created. The body goes into the message to show why any
      // other status came back.
      Assert.True(status == HttpStatusCode.Created, status + " " + greeting);
      // With times = 2 the greeting ends in two '!'; the result is a JSON string, so it keeps its
      // quotes.
      Assert.Equal("\"Hello Ann!!\"", greeting.Trim());
    }

    [Fact]
    public void BadParameterIs400AndLoginWithoutTokenIs401()
    {
      HttpStatusCode status;
      Send("GET", fApi + "calc/sum?a=two&b=3", null, out status);
      // "two" cannot be read as the number a.
      Assert.Equal(HttpStatusCode.BadRequest, status);

      Send("GET", fApi + "secret", null, out status);
      // secret needs a login token, so a call without one gets 401, not 404.
      Assert.Equal(HttpStatusCode.Unauthorized, status);

      Send("GET", fApi + "nothing", null, out status);
      Assert.Equal(HttpStatusCode.NotFound, status);
    }

    [Fact]
    public void ApiRootServesOpenApiDocument()
    {
      HttpStatusCode status;
      // The API root answers with the OpenAPI document, which carries the configured name and
      // every path.
      var document = Send("GET", fApi, null, out status);
      Assert.Equal(HttpStatusCode.OK, status);
      Assert.Contains("\"swagger\"", document);
      Assert.Contains("Test API", document);
      Assert.Contains("/calc/sum", document);
      Assert.Contains("/calc/greeting", document);
      Assert.Contains("/secret", document);
    }
  }
}
