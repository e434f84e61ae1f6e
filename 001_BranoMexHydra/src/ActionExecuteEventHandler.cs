/*
 * Delegate type for handlers that take a sender and ActionExecuteEventArgs.
 */
using System;

namespace BranoMex.Hydra
{
    public delegate void ActionExecuteEventHandler(Object sender, ActionExecuteEventArgs e);
}
