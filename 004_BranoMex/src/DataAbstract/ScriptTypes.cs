namespace BranoMex.DataAbstract
{
  using System;

  // Arguments of the IScriptDebugProvider events. A script provider (handed in by the host) raises
  // them; nothing in the product reads members of them.
  public class ScriptFrameEnterEventArgs : EventArgs { }
  public class ScriptFrameExitEventArgs : EventArgs { }
  public class ScriptTracePointEventArgs : EventArgs { }
  public class ScriptUnhandledExceptionEventArgs : EventArgs { }
  public class ScriptLogEventArgs : EventArgs { }
}

namespace BranoMex.DataAbstract
{
  /// <summary>
  /// A row handed to the script provider's row events (OnNewRow, BeforePost, BeforeDelete); the
  /// provider that a host hands in knows the row types it gets.
  /// </summary>
  public interface IRowHelper
  {
  }
}
