using System;
using System.Collections.ObjectModel;

namespace BranoMex.SDK.Server
{
  /// <summary>
  /// The dispatchers of a server channel, found by name (case-insensitive); an unknown name gives
  /// null.
  /// </summary>
  public class MessageDispatchers : Collection<MessageDispatcher>
  {
    public MessageDispatcher this[string name]
    {
      get
      {
        foreach (var dispatcher in this)
        {
          if (String.Equals(dispatcher.Name, name, StringComparison.OrdinalIgnoreCase))
            return dispatcher;
        }
        return null;
      }
    }
  }
}
