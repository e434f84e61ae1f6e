using System;

namespace BranoMex.Hydra
{
    /// <summary>
    /// Names a plugin type for the host. A type may carry several; the first with a non-empty
    /// Name is used, and without one the type's own name is used.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class PluginAttribute : Attribute
    {
        public string Name { get; set; }
        public string UserData { get; set; }
    }
}
