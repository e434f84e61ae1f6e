/*
 * Registers with a container each concrete exported type that derives from Service and lacks
 * AbstractAttribute. The types come from the assemblies returned by
 * ReflectionHelpers.GetUserAssemblies(true). Control flows from assemblies to exported types, then
 * through the filter to Register. A null assembly list or a null type list is skipped, not treated
 * as an error.
 */
using System;
using System.Reflection;
using BranoMex.SDK.Helpers;

namespace BranoMex.SDK.Server
{
	internal sealed class DependencyContainerRegistrar
	{
		private readonly IDependencyContainer _container;

		public DependencyContainerRegistrar(IDependencyContainer container)
		{
			_container = container;
		}

		public void RegisterServices()
		{
            RegisterServices(ReflectionHelpers.GetUserAssemblies(true));
		}

		private void RegisterServices(System.Collections.Generic.IEnumerable<Assembly> assemblies)
		{
			if (assemblies != null)
				foreach (var assembly in assemblies)
					RegisterServices(assembly);
		}

		private void RegisterServices(Assembly assembly)
		{
			var types = ReflectionHelpers.GetExportedTypes(assembly);

			if (types != null)
				foreach (var type in types)
				{
					if (!IsRegistrableService(type))
						continue;

					_container.Register(type);
				}
		}

		private bool IsRegistrableService(Type type)
		{
			// Interfaces and abstract classes are excluded because the container would have
			// nothing to instantiate.
			if (type.IsAbstract || type.IsInterface)
				return false;

			if (!typeof(Service).IsAssignableFrom(type))
				return false;

			// Inherited attributes are not considered (false), so a subclass of a class marked
			// Abstract is still registered unless it carries the attribute itself.
			return TypeHelpers.IsAttributeDefined(type, typeof(AbstractAttribute), false) == false;
		}
	}
}
