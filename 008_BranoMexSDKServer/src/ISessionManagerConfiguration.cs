/*
 * Session manager settings: the kind of manager, a timeout, and the application ID, host and port
 * used by the Olympia manager.
 */
using System;

namespace BranoMex.SDK.Server
{
  public interface ISessionManagerConfiguration
  {
    SessionManagerType ManagerType
    {
      get;
      set;
    }

    int Timeout
    {
      get;
      set;
    }

    Guid OlympiaApplicationId
    {
      get;
      set;
    }

    string OlympiaHost
    {
      get;
      set;
    }

    int OlympiaPort
    {
      get;
      set;
    }
  }
}
