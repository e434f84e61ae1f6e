/*
 * A list of IROEventSink handlers that also serves as IROEventSinkHandlers, with the same three
 * constructors List offers.
 */
using System.Collections.Generic;

namespace BranoMex.SDK
{
  internal sealed class EventSinkHandlersList : List<IROEventSink>, IROEventSinkHandlers
  {
    public EventSinkHandlersList(IEnumerable<IROEventSink> collection) : base(collection)
    {
    }

    public EventSinkHandlersList(int capacity) : base(capacity)
    {
    }

    public EventSinkHandlersList()
    {
    }
  }
}
