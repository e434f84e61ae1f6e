using System;

namespace BranoMex.Hydra
{
    /// <summary>
    /// Passed to ActionExecuteEventHandler when an action is executed.
    /// </summary>
    public class ActionExecuteEventArgs : EventArgs
    {
    }
}
