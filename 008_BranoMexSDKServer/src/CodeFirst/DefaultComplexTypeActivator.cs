/*
 * Creates instances of a type through its parameterless constructor. The constructor is compiled
 * once into a delegate, and each CreateInstance call runs that delegate through DynamicInvoke.
 */
using System;
using System.Linq.Expressions;


namespace BranoMex.SDK.Server.CodeFirst
{
    internal sealed class DefaultComplexTypeActivator : ITypeActivator
    {
        private readonly Func<object> _typeActivator;
   
        public DefaultComplexTypeActivator(Type type)
        {
            _typeActivator = Expression.Lambda<Func<object>>(Expression.New(type)).Compile();
        }

        #region Implementation of ITypeActivator

        public object CreateInstance()
        {
            return _typeActivator.DynamicInvoke();
        }

        #endregion
    }
}
