/*
 * Delegate type for handlers that take a sender and TabKeyPressedEventArgs.
 */
using System;

namespace BranoMex.Hydra
{
    public delegate void TabKeyPressedEventHandler(Object sender, TabKeyPressedEventArgs e);
}
