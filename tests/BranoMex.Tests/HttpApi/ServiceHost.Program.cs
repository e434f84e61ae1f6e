#if SERVICE_HOST
// Not part of the test assembly: ServiceHost compiles this file, with ServiceHost.rodl as its
// RODL resource, into a server exe of its own, as a user writes one (services beside a Main that
// runs ApplicationServer), so that the program's start finds these services and no others.
using System;
using BranoMex.SDK;
using BranoMex.SDK.Server;

namespace BranoMex.Tests.HttpApi
{
  public static class Program
  {
    [STAThread]
    public static int Main(string[] args)
    {
      return new ApplicationServer("BranoMex.Server").Run(args);
    }
  }

  [Service(Name = "ApiCalcService", InvokerClass = typeof(ApiCalcService_Invoker))]
  public class ApiCalcService : Service
  {
    public int Sum(int a, int b)
    {
      return a + b;
    }

    public string Greeting(string name, int times)
    {
      return "Hello " + name + new string('!', times);
    }
  }

  [Service(Name = "ApiSecretService", InvokerClass = typeof(ApiCalcService_Invoker))]
  [ServiceRequiresLogin]
  public class ApiSecretService : ApiCalcService
  {
  }

  // A code-first service: attributes only, no RODL entry and no invoker.
  [Service]
  public class CodeFirstCalcService : Service
  {
    [ApiMethod(HttpApiPath = "codefirst/sum", HttpApiMethod = BranoMex.SDK.Server.HttpApi.ApiRequestMethod.Get)]
    public int Sum(int a, int b)
    {
      return a + b;
    }

    // Fires a code-first event sink, whose proxy the program emits at its start.
    [ServiceMethod]
    public int SumAndNotify(int a, int b)
    {
      GetEventSink<ICodeFirstCalcEvents>().Summed(a + b);
      return a + b;
    }
  }

  // A code-first event sink: attributes only, no RODL entry and no invoker.
  [EventSink]
  public interface ICodeFirstCalcEvents : IROEventSink
  {
    void Summed(int result);
  }

  [Invoker]
  public class ApiCalcService_Invoker
  {
    public static void Invoke_Sum(IROService __Instance, IMessage __Message, IServerChannelInfo __ServerChannelInfo, out ResponseOptions __oResponseOptions)
    {
      int result = ((ApiCalcService)__Instance).Sum(__Message.ReadInt32("a"), __Message.ReadInt32("b"));
      __Message.InitializeResponseMessage(__ServerChannelInfo, "ApiLibrary", "ApiCalcService", "SumResponse");
      __Message.WriteInt32("Result", result);
      __Message.FinalizeMessage();
      __oResponseOptions = ResponseOptions.roDefault;
    }

    public static void Invoke_Greeting(IROService __Instance, IMessage __Message, IServerChannelInfo __ServerChannelInfo, out ResponseOptions __oResponseOptions)
    {
      string name = __Message.ReadUtf8String("name");
      int times = __Message.ReadInt32("times");
      string result = ((ApiCalcService)__Instance).Greeting(name, times);
      __Message.InitializeResponseMessage(__ServerChannelInfo, "ApiLibrary", "ApiCalcService", "GreetingResponse");
      __Message.WriteUtf8String("Result", result);
      __Message.FinalizeMessage();
      __oResponseOptions = ResponseOptions.roDefault;
    }

    public static void Invoke_Secret(IROService __Instance, IMessage __Message, IServerChannelInfo __ServerChannelInfo, out ResponseOptions __oResponseOptions)
    {
      __Message.InitializeResponseMessage(__ServerChannelInfo, "ApiLibrary", "ApiSecretService", "SecretResponse");
      __Message.WriteUtf8String("Result", "hidden");
      __Message.FinalizeMessage();
      __oResponseOptions = ResponseOptions.roDefault;
    }
  }
}
#endif
