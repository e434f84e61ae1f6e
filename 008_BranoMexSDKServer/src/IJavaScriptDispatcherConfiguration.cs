/*
 * Settings for the HTTP dispatcher serving JavaScript clients: an enable switch, URL path, folder
 * and default file, and flags for serving files and ROJS.
 */
namespace BranoMex.SDK.Server
{
  public interface IJavaScriptDispatcherConfiguration
  {
    bool Enabled
    {
      get;
      set;
    }

    string DefaultFile
    {
      get;
      set;
    }

    string Path
    {
      get;
      set;
    }

    string Folder
    {
      get;
      set;
    }

    bool ServeFiles
    {
      get;
      set;
    }

    bool ServeROJS
    {
      get;
      set;
    }
  }
}
