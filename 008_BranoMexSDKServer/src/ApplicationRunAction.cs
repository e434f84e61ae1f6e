/*
 * Names what a parsed command line asks the application to do.
 */
namespace BranoMex.SDK.Server
{
  public enum ApplicationRunAction
  {
    Execute,
    ExecuteWithCLI,
    InstallService,
    UninstallService,
    ShowHelp,
  }
}
