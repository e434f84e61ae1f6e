using System;

namespace BranoMex.Hydra
{
    /// <summary>
    /// Backward is true for Shift+Tab. A handler sets Handled to stop all further tab handling.
    /// </summary>
    public class TabKeyPressedEventArgs : EventArgs
    {
        public TabKeyPressedEventArgs(bool backward)
        {
            Backward = backward;
        }

        public bool Backward { get; private set; }
        public bool Handled { get; set; }
    }
}
