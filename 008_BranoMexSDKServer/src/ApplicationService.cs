/*
 * Runs an INetworkServer as a Windows service. Start and continue start the server; stop and pause
 * stop it. The service name is taken from the constructor.
 */
using System.ServiceProcess;

namespace BranoMex.SDK.Server
{
  public class ApplicationService : ServiceBase
  {
    #region Constructors

    public ApplicationService(string serverName, INetworkServer server)
    {
      ServiceName = serverName;
      fServer = server;
      // With pause and continue enabled, pausing stops the server without ending the process.
      CanPauseAndContinue = true;
    }

    #endregion

    #region Methods

    protected override void OnStart(string[] args)
    {
      base.OnStart(args);
      fServer.Start();
    }

    protected override void OnStop()
    {
      base.OnStop();
      fServer.Stop();
    }

    protected override void OnPause()
    {
      base.OnPause();
      fServer.Stop();
    }

    protected override void OnContinue()
    {
      base.OnContinue();
      fServer.Start();
    }

    #endregion

    #region Fields

    private readonly INetworkServer fServer;

    #endregion
  }
}
