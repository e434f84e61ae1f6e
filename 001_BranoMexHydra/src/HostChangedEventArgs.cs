using System;
using BranoMex.Hydra.CrossPlatform;

namespace BranoMex.Hydra
{
    /// <summary>
    /// Carries the new host of a plugin.
    /// </summary>
    public class HostChangedEventArgs : EventArgs
    {
        public HostChangedEventArgs(IHYCrossPlatformHost host)
        {
            Host = host;
        }

        public IHYCrossPlatformHost Host { get; private set; }
    }
}
