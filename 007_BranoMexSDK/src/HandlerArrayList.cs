/*
 * A List of IROEventSink items that also implements IROEventSinkHandlers, adding no members of its
 * own.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace BranoMex.SDK {
  public class HandlerArrayList : List<IROEventSink>, IROEventSinkHandlers {
  }
}
