using System;
using System.Collections.Generic;

namespace BranoMex.SDK.Server
{
  /// <summary>
  /// The default IArgumentParser of ApplicationServer. Switches start with '/', '-' or '--' and
  /// are matched case-insensitively: install, uninstall, cli (or console), help (or ?), debug,
  /// quiet. Every other argument goes to ExtendedParameters. Without an action switch the action
  /// is Execute.
  /// </summary>
  public class ArgumentParser : IArgumentParser
  {
    public ApplicationRunAction RunAction { get; private set; }
    public bool IsDebugEnabled { get; private set; }
    public bool IsQuietModeEnabled { get; private set; }
    public string[] ExtendedParameters { get; private set; }

    public ArgumentParser()
    {
      RunAction = ApplicationRunAction.Execute;
      ExtendedParameters = new string[0];
    }

    public void Parse(string[] arguments)
    {
      var extended = new List<string>();
      foreach (var argument in arguments ?? new string[0])
      {
        switch (argument.TrimStart('/', '-').ToLowerInvariant())
        {
          case "install": RunAction = ApplicationRunAction.InstallService; break;
          case "uninstall": RunAction = ApplicationRunAction.UninstallService; break;
          case "cli":
          case "console": RunAction = ApplicationRunAction.ExecuteWithCLI; break;
          case "help":
          case "h":
          case "?": RunAction = ApplicationRunAction.ShowHelp; break;
          case "debug": IsDebugEnabled = true; break;
          case "quiet":
          case "q": IsQuietModeEnabled = true; break;
          default: extended.Add(argument); break;
        }
      }
      ExtendedParameters = extended.ToArray();
    }
  }
}
