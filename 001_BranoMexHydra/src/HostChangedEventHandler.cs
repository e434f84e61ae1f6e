/*
 * Delegate type for handlers that take a sender and HostChangedEventArgs.
 */
using System;

namespace BranoMex.Hydra
{
    public delegate void HostChangedEventHandler(Object sender, HostChangedEventArgs e);
}
