using System;
using System.Collections.Generic;
using System.Reflection;

namespace BranoMex.SDK.Server
{
  /// <summary>
  /// Calls the static Invoke_&lt;Method&gt; methods of a generated invoker class (its own and
  /// those it inherits). An unknown method gives a null invoker.
  /// </summary>
  public class StaticServiceInvoker : IServiceInvoker
  {
    private const string INVOKE_PREFIX = "Invoke_";
    private readonly Type fInvokerClass;
    private readonly Dictionary<string, ServiceMethodInvoker> fInvokers = new Dictionary<string, ServiceMethodInvoker>();

    public StaticServiceInvoker(Type invokerClass)
    {
      fInvokerClass = invokerClass;
    }

    public ServiceMethodInvoker GetMethodInvoker(string methodName)
    {
      lock (fInvokers)
      {
        ServiceMethodInvoker invoker;
        if (fInvokers.TryGetValue(methodName, out invoker))
          return invoker;

        var method = fInvokerClass.GetMethod(INVOKE_PREFIX + methodName, BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
        if (method != null)
          invoker = (ServiceMethodInvoker)Delegate.CreateDelegate(typeof(ServiceMethodInvoker), method);
        fInvokers[methodName] = invoker;
        return invoker;
      }
    }
  }
}
