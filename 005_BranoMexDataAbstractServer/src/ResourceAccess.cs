using System;
using System.IO;
using System.Reflection;
using System.Xml;

namespace BranoMex.DataAbstract.Server
{
	/// <summary>
	/// Reads XML files (.daConfig, .daConnections, .daSchema) embedded as resources in an assembly.
	/// </summary>
	public static class ResourceAccess
	{
		/// <summary>
		/// The resource whose name ends with name (with the extension added when it lacks one), or
		/// with no name the first resource with the extension; null when the assembly has none.
		/// </summary>
		public static XmlDocument RetrieveXmlResource(string name, Assembly assembly, string extension)
		{
			if (assembly == null)
				return null;
			if (!String.IsNullOrEmpty(name) && !name.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
				name += extension;
			foreach (string resource in assembly.GetManifestResourceNames())
			{
				bool match = String.IsNullOrEmpty(name)
					? resource.EndsWith(extension, StringComparison.OrdinalIgnoreCase)
					: resource.Equals(name, StringComparison.OrdinalIgnoreCase) || resource.EndsWith("." + name, StringComparison.OrdinalIgnoreCase);
				if (!match)
					continue;
				using (Stream stream = assembly.GetManifestResourceStream(resource))
				{
					var result = new XmlDocument();
					result.Load(stream);
					return result;
				}
			}
			return null;
		}

		/// <summary>
		/// Looks in the Data Abstract assemblies: this one, then BranoMex.DataAbstract.
		/// </summary>
		public static XmlDocument RetrieveDataAbstractXmlResource(string name, string extension)
		{
			return RetrieveXmlResource(name, typeof(ResourceAccess).Assembly, extension)
				?? RetrieveXmlResource(name, typeof(DAException).Assembly, extension);
		}
	}
}
