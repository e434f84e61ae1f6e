using System;
using BranoMex.SDK;
using BranoMex.SDK.Server;
using BranoMex.SDK.Server.ClassFactories;

namespace BranoMex.Tests.Server
{
  // A small RODL service as the code generator writes them: interface, implementation with
  // [Service] and [StandardClassFactory], and an invoker with one static Invoke_ method a call.

  public interface ICalcService : IROService
  {
    int Sum(int a, int b);
  }

  [Service(Name = "CalcService", InvokerClass = typeof(CalcService_Invoker))]
  [StandardClassFactory]
  public class CalcService : Service, ICalcService
  {
    public int Sum(int a, int b)
    {
      // A negative a throws. The tests look for this exact message text.
      if (a < 0)
        throw new ArgumentOutOfRangeException("a", "Only positive numbers are summed.");
      return a + b;
    }
  }

  /// <summary>
  /// It reuses CalcService's invoker. ServiceRequiresLogin makes a call without a session fail.
  /// </summary>
  [Service(Name = "SecureCalcService", InvokerClass = typeof(CalcService_Invoker))]
  [StandardClassFactory]
  [ServiceRequiresLogin]
  public class SecureCalcService : CalcService
  {
  }

  [Invoker]
  public class CalcService_Invoker
  {
    public static void Invoke_Sum(IROService __Instance, IMessage __Message, IServerChannelInfo __ServerChannelInfo, out ResponseOptions __oResponseOptions)
    {
      // The names "A", "B" and "Result" must match the RODL and what the clients write.
      int a = __Message.ReadInt32("A");
      int b = __Message.ReadInt32("B");
      int result = ((ICalcService)__Instance).Sum(a, b);
      // The response message is named "SumResponse".
      __Message.InitializeResponseMessage(__ServerChannelInfo, "CalcLibrary", "CalcService", "SumResponse");
      __Message.WriteInt32("Result", result);
      __Message.FinalizeMessage();
      __oResponseOptions = ResponseOptions.roDefault;
    }
  }
}
