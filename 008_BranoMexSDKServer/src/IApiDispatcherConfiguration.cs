/*
 * Settings for the HTTP API dispatcher: an on/off switch, a host and path, and a name and version.
 */
namespace BranoMex.SDK.Server
{
  public interface IApiDispatcherConfiguration
  {
    bool Enabled
    {
      get;
      set;
    }

    string Host
    {
      get;
      set;
    }

    string Path
    {
      get;
      set;
    }

    string Name
    {
      get;
      set;
    }

    string Version
    {
      get;
      set;
    }
  }
}
