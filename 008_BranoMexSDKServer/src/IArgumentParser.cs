/*
 * Parses command-line arguments into a run action, debug and quiet flags, and extra parameters.
 */
namespace BranoMex.SDK.Server
{
  public interface IArgumentParser
  {
    ApplicationRunAction RunAction { get; }
    bool IsDebugEnabled { get; }
    bool IsQuietModeEnabled { get; }
    string[] ExtendedParameters { get; }

    void Parse(string[] arguments);
  }
}
