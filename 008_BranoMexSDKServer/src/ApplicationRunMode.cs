/*
 * Names the three ways the application can be hosted while it runs.
 */
namespace BranoMex.SDK.Server
{
  internal enum ApplicationRunMode
  {
    ConsoleApplication,
    WindowsApplication,
    Service,
  }
}
