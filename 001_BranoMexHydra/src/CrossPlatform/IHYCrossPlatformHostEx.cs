/*
 * Extends the host contract so a plugin can fetch the host's native window handle.
 */
using System;
using System.Runtime.InteropServices;

namespace BranoMex.Hydra.CrossPlatform
{
    [Guid("F7CA7790-EB8E-42B9-8B08-20CB1F58D2B2")]
    public interface IHYCrossPlatformHostEx : IHYCrossPlatformHost
    {
        void GetNativeHandle(out IntPtr hostHWND);
    }
}
