using System;

namespace BranoMex.Hydra
{
    /// <summary>
    /// Names the wrapper class through which a native host creates and drives the plugin.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class NeedsManagedWrapperAttribute : Attribute
    {
        public NeedsManagedWrapperAttribute(Type wrapperType)
        {
            WrapperType = wrapperType;
        }

        public Type WrapperType { get; private set; }
    }
}
