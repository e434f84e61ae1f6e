/*
 * Declares an event sink whose single event carries target client IDs, an event ID and binary
 * data; the attribute names the invoker class used to call it.
 */
using System;
using BranoMex.SDK;
using BranoMex.SDK.Types;

using System.Reflection;
[assembly:BranoMex.SDK.RODLFile("MTcW6bh7M0ClKJe0fqSlCA", "ISLdYXkixPSVVD2UI9FdYY")]

namespace BranoMex.SDK.Server
{
  [EventSink(Name = "OlympiaEvents", InvokerClass = typeof(OlympiaEvents_EventSinkInvoker))]
  [Obfuscation(Exclude = true)]
  public interface IOlympiaEvents : IROEventSink
  {
    void HaveMessage(Guid[] targets, string eventId, Binary data);
  }
}
