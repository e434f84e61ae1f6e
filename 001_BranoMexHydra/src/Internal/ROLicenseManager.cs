/*
 * Looks up a component's saved license string in a licenses resource embedded in the component's
 * assembly. The first successful call for an assembly finds the resource, deserializes it and
 * caches the resulting table under the assembly's full name in a shared static table. Later calls
 * read from the cache. A cache miss is filled under a lock, with a second check inside the lock.
 */
using System;
using System.IO;
using System.Collections;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using System.Security;
using System.Security.Permissions;
using System.Globalization;

namespace BranoMex.Hydra.Internal
{
	internal class ROLicenseManager
	{
		/// <summary>
		/// Maps an assembly's full name to a Hashtable that maps assembly-qualified type names to
		/// license strings. Entries are only added here and never removed.
		/// </summary>
		private static Hashtable fAssemblyCache = new Hashtable();

		public static string GetSavedLicense(Type componentType, Assembly componentAssembly)
		{
			if (componentType == null || componentAssembly == null) return null;

			if (fAssemblyCache.ContainsKey(componentAssembly.FullName))
			{
				Hashtable lAssemblyLicenses = fAssemblyCache[componentAssembly.FullName] as Hashtable;

				// If the assembly is cached but has no entry for this type, the lookup yields
				// null.
				return lAssemblyLicenses[componentType.AssemblyQualifiedName] as string;
			}

			lock (fAssemblyCache)
			{
				// cache may have been initialized after the if-test above but before processing got to this code
				// so, double check inside the lock to see if another thread fixed it up for us
				if (fAssemblyCache.ContainsKey(componentAssembly.FullName))
				{
					Hashtable lAssemblyLicenses = fAssemblyCache[componentAssembly.FullName] as Hashtable;

					return lAssemblyLicenses[componentType.AssemblyQualifiedName] as string;
				}

				try
				{
					string lMainAssemblyName = Path.GetFileName(componentAssembly.Location);
					// For an assembly file named Plugin.dll, the expected resource name is
					// Plugin.dll.licenses.
					String lLicenseResourceName = lMainAssemblyName + ".licenses";
					Stream lLicenseResource = componentAssembly.GetManifestResourceStream(lLicenseResourceName);

					if (lLicenseResource == null)
					{
						//use alternative, case-insensitive search for resource name
						string[] lResList = componentAssembly.GetManifestResourceNames();
						if (lResList != null)
						for (int i = 0; i < lResList.Length; i++)
						{
							string lResName = lResList[i];
							if (String.Compare(lResName, lLicenseResourceName, true, CultureInfo.InvariantCulture) == 0)
							{
								lLicenseResource = componentAssembly.GetManifestResourceStream(lResName);
								break;
							}
						}
					}

					if (lLicenseResource != null)
					{
						// The formatter permission is limited and asserted only around
						// deserialization, and both are reverted in the finally block.
						object lDeserializedInfo = null;

						(new SecurityPermission(SecurityPermissionFlag.SerializationFormatter)).PermitOnly();
						(new SecurityPermission(SecurityPermissionFlag.SerializationFormatter)).Assert();

						try
						{
							IFormatter lDeserializer = new BinaryFormatter() as IFormatter;

							lDeserializedInfo = lDeserializer.Deserialize(lLicenseResource);
						}
						finally
						{
							CodeAccessPermission.RevertAssert();
							CodeAccessPermission.RevertPermitOnly();
						}

						// Only an array whose first item names this assembly's file (compared
						// case-insensitively) and whose second item is a Hashtable gets cached.
						// Any other shape leaves the assembly uncached, so the next call searches
						// the resources again.
						if (lDeserializedInfo is object[] && (lDeserializedInfo as object[]).Length >= 2)
						{
							if (lDeserializedInfo as object[] != null && 
								(lDeserializedInfo as object[])[0] is string && 
								String.Compare((lDeserializedInfo as object[])[0].ToString(), lMainAssemblyName, true, CultureInfo.InvariantCulture) == 0)
							{
								Hashtable lAssemblyLicenses = (lDeserializedInfo as object[])[1] as Hashtable;

								if (lAssemblyLicenses != null)
								{
									fAssemblyCache.Add(componentAssembly.FullName, lAssemblyLicenses);
								}

							}
						}
					}
				}
				catch (NotSupportedException e)
				{
					// A NotSupportedException whose message mentions .resources is ignored and
					// falls through to the final lookup. Any other NotSupportedException shows a
					// message box and returns null.
					if (e.Message.IndexOf(".resources") == -1)
					{
						MessageBox.Show("GetSavedLicense() caught exception: ", e.Message);
						return null;
					}
				}
				catch (Exception)
				{
					throw;
				}
			}

			// Reached after a missing or unusable resource leaves the assembly uncached, in which
			// case null is returned.
			if (!fAssemblyCache.ContainsKey(componentAssembly.FullName)) return null;

			Hashtable lLicenses = fAssemblyCache[componentAssembly.FullName] as Hashtable;

			return lLicenses[componentType.AssemblyQualifiedName] as string;
		}
	}
}
