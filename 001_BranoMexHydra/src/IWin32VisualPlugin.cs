/*
 * A visual plugin that is embedded under a parent given as a raw window handle.
 */
using System;

namespace BranoMex.Hydra
{
    public interface IWin32VisualPlugin : IVisualPlugin
    {
        void ShowParented(IntPtr parent);
    }
}
