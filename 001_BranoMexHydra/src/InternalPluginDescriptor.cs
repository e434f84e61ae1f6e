/*
 * Describes one plugin type: the constructor takes its name and user data from a PluginAttribute
 * with a non-empty Name, or else uses the type's simple name and empty data. It also collects the
 * GUIDs of the type and all its interfaces. Callers then match the plugin by type name or by
 * interface GUID and create instances through the parameterless constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using BranoMex.Hydra.CrossPlatform;

namespace BranoMex.Hydra
{
	internal class InternalPluginDescriptor : IHYCrossPlatformPluginDescriptor
	{
		private readonly Type _pluginType;
		private readonly HashSet<Guid> _pluginInterfaces;

		private void LoadPluginDefinition()
		{
			PluginAttribute attr = null;
			// Passing false skips attributes declared only on base classes.
			foreach (var a in _pluginType.GetCustomAttributes(false))
			{
				var temp = a as PluginAttribute;
				if (temp != null && !String.IsNullOrEmpty(temp.Name))
				{
					attr = temp;
					break;
				}
			}

			if (attr != null)
			{
				Name = attr.Name;
				UserData = attr.UserData;
			}
			else
			{
				Name = _pluginType.Name;
				UserData = "";
			}

			LoadPluginInterfaces(_pluginType);
		}

		private void LoadPluginInterfaces(Type pluginInterface)
		{
			var guidAttr = pluginInterface.GetCustomAttributes(typeof(GuidAttribute), false);
			if ((guidAttr != null) && (guidAttr.Length > 0))
			{
				var a = guidAttr[0] as GuidAttribute;
				var id = new Guid(a.Value);
				// The same interface can be reached along several inheritance paths, so an
				// already-recorded GUID ends that branch.
				if (_pluginInterfaces.Contains(id))
					return;

				_pluginInterfaces.Add(id);
			}

			foreach (var i in pluginInterface.GetInterfaces())
			{
				LoadPluginInterfaces(i);
			}
		}

		public InternalPluginDescriptor(Type pluginType)
		{
			_pluginType = pluginType;
			_pluginInterfaces = new HashSet<Guid>();
			LoadPluginDefinition();
		}

		public string Name { get; private set; }
		public string UserData { get; private set; }

		public bool CheckPluginType(string pluginType)
		{
			// Only the simple name is compared, so same-named types in different namespaces both
			// match.
			return _pluginType.Name == pluginType;
		}

		public bool CheckPluginInterface(ref Guid pluginInterfaceId)
		{
			return _pluginInterfaces.Contains(pluginInterfaceId);
		}

		public object CreateInstance()
		{
			return Activator.CreateInstance(_pluginType);
		}
	}
}
