/*
 * Receives exceptions thrown by service methods, with service and method names.
 */
using System;

namespace BranoMex.SDK.Server
{
  internal interface IServiceEvents
  {
    void OnServiceMethodException(string serviceName, string methodName, Exception exception);
  }
}
