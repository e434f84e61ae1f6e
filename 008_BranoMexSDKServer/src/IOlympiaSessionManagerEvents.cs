/*
 * Declares an event sink that reports the IDs of expired sessions in a single call; the attribute
 * ties it to its invoker class.
 */
using System;
using BranoMex.SDK;

using System.Reflection;
[assembly:BranoMex.SDK.RODLFile("MTcW6bh7M0ClKJe0fqSlCA", "ISLdYXkixPSVVD2UI9FdYY")]

namespace BranoMex.SDK.Server
{
  [EventSink(Name = "OlympiaSessionManagerEvents", InvokerClass = typeof(OlympiaSessionManagerEvents_EventSinkInvoker))]
  [Obfuscation(Exclude = true)]
  public interface IOlympiaSessionManagerEvents : IROEventSink
  {
    void SessionsExpired(Guid[] expiredSessions);
  }
}
