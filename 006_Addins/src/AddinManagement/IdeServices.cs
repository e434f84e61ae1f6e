/*
 * ServiceLocator maps a requested type to one shared instance under a lock: Register adds entries
 * and throws on duplicates, Unregister removes them, and Resolve returns the stored instance or
 * else creates the first concrete class in this assembly assignable to the type and stores it for
 * later calls. WelcomeText formats localized strings from resources named after its own type,
 * inserting a name into the format where it takes one.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Resources;

namespace AddinManagement {
	public static class ServiceLocator {
		static object lockObject = new object();

		static Dictionary<Type, object> serviceLocator = new Dictionary<Type, object>();

		/// <summary>
		/// Scans in GetTypes order, which the runtime does not define, so with several
		/// implementations the one picked is not fixed; a concrete class requested directly can
		/// match itself.
		/// </summary>
		static Type GetImplementingType(Type t) {
			foreach (var i in typeof(ServiceLocator).Assembly.GetTypes())
				if (i.IsClass && !i.IsAbstract && t.IsAssignableFrom(i))
					return i;
			return null;
		}

		public static void Register<I, T>() {
			var instance = Activator.CreateInstance(typeof(T));
			Register<I>(instance);
		}

		public static void Register<I>(object instance) {
			Register(typeof(I), instance);
		}

		public static void Register(Type type, object instance) {
			lock (lockObject) {
				if (serviceLocator.ContainsKey(type))
					throw new ServiceException("Service already registered: " + type?.FullName);
				serviceLocator.Add(type, instance);
			}
		}

		/// <summary>
		/// Keys on the runtime class, so Resolve of an interface it implements does not find it and
		/// creates a separate instance.
		/// </summary>
		public static void Register(object instance) {
			Register(instance.GetType(), instance);
		}

		public static bool IsRegistered<I>() {
			return serviceLocator.ContainsKey(typeof(I));
		}

		public static void Unregister(Type type) {
			lock (lockObject) {
				if (!serviceLocator.ContainsKey(type))
					throw new ServiceException("Service is not registered: " + type?.FullName);
				serviceLocator.Remove(type);
			}
		}

		public static T Resolve<T>() {
			lock (lockObject) {
				if (serviceLocator.ContainsKey(typeof(T)))
					return (T)serviceLocator[typeof(T)];

				var type = GetImplementingType(typeof(T));
				if (type == null)
					throw new ServiceException("Service is not implemented: " + typeof(T).FullName);

				var instance = Activator.CreateInstance(type);
				// lock is reentrant, so Register can take it again here; storing the instance
				// makes every later Resolve of this type return the same object.
				Register(typeof(T), instance);
				return (T)instance;
			}
		}
	}

	public static class WelcomeText {
		static ResourceManager rm = new ResourceManager(typeof(WelcomeText));

		/// <summary>
		/// A missing resource key makes GetString return null, which String.Format rejects with
		/// ArgumentNullException.
		/// </summary>
		public static string InstallingNewComponentsInto (string name) => String.Format(rm.GetString("InstallingNewComponentsInto"), name);

		public static string InstallingFor (string name) => String.Format(rm.GetString("EverwoodInstallingFor"), name);

		public static string ErrorInstallingComponentAssemblies (string name) => String.Format(rm.GetString("ErrorInstallingComponentAssemblies"), name);

		public static string ProductName() => rm.GetString("EverwoodName");
		public static string ProductDescription() => rm.GetString("EverwoodDescription");

		public static string WelcomeTo (string name) => String.Format(rm.GetString("WelcomeTo"), name);

		public static string WelcomeNetSample () => rm.GetString("EverwoodWelcomeNetSample");

		public static string WelcomeLanguage () => rm.GetString("EverwoodWelcomeLanguage");

		public static string WelcomeCategory () => rm.GetString("EverwoodWelcomeCategory");

	}
}
