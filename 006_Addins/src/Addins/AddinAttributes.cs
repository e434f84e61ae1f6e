using System;

namespace Addins
{
    /// <summary>
    /// Marks a type whose public static Register method is called when the addin loader initializes its assembly
    /// </summary>
    public sealed class RegisterAddinAttribute : Attribute
    {
        /// <summary>
        /// The loader matches this exact attribute type and invokes a parameterless public static
        /// method.
        /// </summary>
        public RegisterAddinAttribute()
        {
        }
    }

    /// <summary>
    /// Marks a type whose public static Install method is called when its assembly is installed
    /// </summary>
    public sealed class InstallComponentAttribute : Attribute
    {
        public InstallComponentAttribute()
        {
        }
    }
}
