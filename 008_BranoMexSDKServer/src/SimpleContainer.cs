/*
 * Resolves objects by type, either from a table of fixed singleton instances or by running an
 * activator function stored for each type. Registering a type compiles an expression-tree
 * activator for its public constructor with the fewest parameters. Each constructor parameter is
 * resolved once, when the activator is built, and baked in as a constant. Unregistered concrete
 * types get an activator compiled and cached on first request. Singletons are checked first, so a
 * type registered both ways resolves to the singleton.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace BranoMex.SDK.Server
{
    /// <summary>
    /// Simple DI container with support for constructor injection, singleton and transient services.  
    /// </summary>
    public sealed class SimpleContainer: IDependencyContainer
    {
        /// <summary>
        /// Guards only the activator lookup and lazy creation in GetInstance; the Register methods write to the
        /// dictionaries without taking this lock.
        /// </summary>
        readonly object _syncRoot = new object();
        /// <summary>
        /// Singleton table checked before the activators; GetInstance reads it without taking the
        /// lock.
        /// </summary>
        readonly IDictionary<Type, object> _singletonInstances = new Dictionary<Type, object>(64);
        /// <summary>
        /// Activators keyed by service type; several service types can share one activator, because
        /// Register reuses the implementation's entry when there is one.
        /// </summary>
        readonly IDictionary<Type, Func<object>> _typeActivators = new Dictionary<Type, Func<object>>(256);

        public SimpleContainer()
        {
        }

        public void Register(Type serviceType)
        {
            Register(serviceType, serviceType);
        }

        /// <summary>
        /// Reuses the activator already stored for the implementation type, so a factory registered
        /// for that type also serves this service type; otherwise a new activator is compiled and
        /// stored only under serviceType. Registering the same service type again replaces its
        /// activator.
        /// </summary>
        public void Register(Type serviceType, Type implementationType)
        {
            Func<object> activator;
            if (!_typeActivators.TryGetValue(implementationType, out activator))
            {
                activator = CreateActivator(implementationType);
            }
            _typeActivators[serviceType] = activator;
        }

        public void Register(Type serviceType, Func<object> factory)
        {
            _typeActivators[serviceType] = factory;
        }

        public void Register<TService>()
        {
            Register(typeof(TService), typeof(TService));
        }

        public void Register<TService, TImplementation>()
        {
            Register(typeof(TService), typeof(TImplementation));
        }

        public void Register<TService>(Func<object> factory)
        {
            Register(typeof(TService), factory);
        }

        public void RegisterSingleton(Type serviceType)
        {
            RegisterSingleton(serviceType, serviceType);
        }

        /// <summary>
        /// The instance is created now, at registration, not on first request.
        /// </summary>
        public void RegisterSingleton(Type serviceType, Type implementationType)
        {
            Func<object> activator;
            if (!_typeActivators.TryGetValue(implementationType, out activator))
            {
                activator = CreateActivator(implementationType);
            }
            var instance = activator();
            RegisterSingleton(serviceType, instance);
        }

        public void RegisterSingleton(Type serviceType, object instance)
        {
            _singletonInstances[serviceType] = instance;
        }

        public void RegisterSingleton<TService>()
        {
            RegisterSingleton(typeof(TService), typeof(TService));
        }

        public void RegisterSingleton<TService, TImplementation>()
        {
            RegisterSingleton(typeof(TService), typeof(TImplementation));
        }

        /// <summary>
        /// The key is the static type TService, not the runtime type of the instance.
        /// </summary>
        public void RegisterSingleton<TService>(TService instance)
        {
            RegisterSingleton(typeof(TService), instance);
        }

        /// <summary>
        /// A registered activator is read under the lock but run outside it. On a miss, the lookup
        /// is repeated under the lock before compiling, so two threads asking for the same
        /// unregistered type add it only once, because Add would throw on a duplicate key.
        /// </summary>
        public object GetInstance(Type serviceType)
        {
            object singleton;
            if (_singletonInstances.TryGetValue(serviceType, out singleton))
            {
                return singleton;
            }
            Func<object> activator;
            bool found;
            lock(_syncRoot)
            {
                found = _typeActivators.TryGetValue(serviceType, out activator);
            }
            if (found)
            {
                return activator();
            }
            lock(_syncRoot)
            {
                if (_typeActivators.TryGetValue(serviceType, out activator))
                {
                    return activator();
                }
                activator = CreateActivator(serviceType);
                _typeActivators.Add(serviceType, activator);
                return activator();
            }
        }

        /// <summary>
        /// Rejects interfaces and abstract types with InvalidOperationException, then picks the
        /// public constructor with the fewest parameters; OrderBy is stable, so ties keep
        /// GetConstructors order. Example: given constructors taking () and (ILogger), the
        /// parameterless one is used.
        /// </summary>
        private Func<object> CreateActivator(Type serviceType)
        {
            if (serviceType.IsInterface)
            {
                throw new InvalidOperationException("Cannot resolve interface: " + serviceType.Name);
            }
            if (serviceType.IsAbstract)
            {
                throw new InvalidOperationException("Cannot resolve abstract type: " + serviceType.Name);
            }
            var constructors = serviceType.GetConstructors().OrderBy(c => c.GetParameters().Length);
            var ctor = constructors.FirstOrDefault();
            if (ctor == null)
            {
                throw new InvalidOperationException("No public constructors found for type: " + serviceType.Name);
            }
            var parameters = ctor.GetParameters();
            if (parameters.Length == 0)
            {
                return Expression.Lambda<Func<object>>(Expression.New(serviceType)).Compile();
            }
            var parameterTypes = parameters.Select(p => p.ParameterType);
            // Parameters are resolved while the expression is built, so a transient dependency
            // becomes one instance shared by every object this activator creates. The recursive
            // GetInstance call can re-enter the lock, which is allowed because C# lock is
            // reentrant.
            var parameterInstances = parameterTypes.Select(GetInstance);
            var arguments = parameterInstances.Select(value => (Expression)Expression.Constant(value));
            return Expression.Lambda<Func<object>>(Expression.New(ctor, arguments)).Compile();
        }
    }
}
