/*
 * Chooses a complex type's activator: abstract types get one that throws on every creation, others
 * get the default activator.
 */
using System;
using BranoMex.SDK;
using BranoMex.SDK.Server;

namespace BranoMex.SDK.Server.CodeFirst
{
    static internal class ComplexTypeActivatorFactory
    {
        public static ITypeActivator Create(Type type, bool isAbstract)
        {
            return isAbstract ? new AbstractEntityActivator(type) : new DefaultComplexTypeActivator(type) as ITypeActivator;
        }
    }

}
