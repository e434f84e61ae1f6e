using System;

namespace BranoMex.Hydra.CrossPlatform
{
    /// <summary>
    /// Base of every interface that a native host and a plugin exchange.
    /// </summary>
    public interface IHYCrossPlatformInterface
    {
    }

    /// <summary>
    /// The application that hosts the plugins.
    /// </summary>
    public interface IHYCrossPlatformHost : IHYCrossPlatformInterface
    {
    }

    public interface IHYCrossPlatformPlugin : IHYCrossPlatformInterface
    {
        IHYCrossPlatformHost Host { get; set; }
    }

    public interface IHYCrossPlatformVisualPluginEx : IHYCrossPlatformVisualPlugin
    {
        /// <summary>
        /// Returns true when the plugin handled the shortcut itself.
        /// </summary>
        bool HandleShortCuts(ushort @char);
        void RemoveFocus();
    }

    /// <summary>
    /// Names the native unit that declares the same interface.
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class)]
    public class DelphiAttribute : Attribute
    {
        public string Unit { get; set; }
    }
}
