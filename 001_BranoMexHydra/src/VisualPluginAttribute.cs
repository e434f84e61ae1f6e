using System;

namespace BranoMex.Hydra
{
    /// <summary>
    /// Marks a plugin that has a visual UI.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class VisualPluginAttribute : Attribute
    {
    }
}
