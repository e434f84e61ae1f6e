/*
 * Holds one event sink's name, invoker type and custom invoker, all fixed at construction, plus
 * its own handler list; callers add or remove handlers through the Handlers list itself.
 */
using System;

namespace BranoMex.SDK
{
  internal sealed class EventSinkInfo
  {
    private readonly string fName;
    private readonly Type fEventInvokerType;
    private readonly ICustomEventInvoker fCustomEventInvoker;
    private readonly EventSinkHandlersList fHandlers;

    public EventSinkInfo(string name, Type eventInvokerType, ICustomEventInvoker customEventInvoker)
    {
      fName = name;
      fEventInvokerType = eventInvokerType;
      fCustomEventInvoker = customEventInvoker;

      // Created here so Handlers is never null before any handler is added, and the list is never
      // replaced afterwards.
      fHandlers = new EventSinkHandlersList();
    }

    public string Name
    {
      get { return fName; }
    }

    public Type EventInvokerType
    {
      get { return fEventInvokerType; }
    }

    public ICustomEventInvoker CustomEventInvoker
    {
      get { return fCustomEventInvoker; }
    }

    public EventSinkHandlersList Handlers
    {
      get { return fHandlers; }
    }
  }
}
