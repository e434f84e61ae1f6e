/*
 * Scans loaded assemblies and their exported types using reflection. An assembly counts as
 * framework by its public key token and as SDK by its simple name, which lets GetUserAssemblies
 * skip either kind. FindAnyType walks exported types through GetExportedTypes, which turns dynamic
 * or unloadable assemblies into empty lists instead of errors. IsDynamicAssembly keeps a reflected
 * IsDynamic property in static fields after its first use. PreserveStackTrace works on an
 * exception alone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Runtime.Serialization;
using System.Reflection.Emit;
using System.Globalization;

namespace BranoMex.SDK.Helpers
{
	public static class ReflectionHelpers
	{
		/// <summary>
		/// Lazy cache: the flag is set after the lookup, so a runtime without the property is
		/// queried once and keeps a null result.
		/// </summary>
		static Boolean _dynamicPropertyCheckPerformed = false;
		static PropertyInfo _dynamicProperty = null;

		/// <summary>
		/// These are compared with the lowercase hex from GetAssemblyPublicKeyToken, so entries
		/// must stay lowercase 16-character strings.
		/// </summary>
		private static readonly IList<string> _frameworkKeys = new List<string>( new string[] { 
			"b77a5c561934e089" // System.Xml, System.Security, System.EnterpriseServices
			, "31bf3856ad364e35" // System, System.Xml, System.IO.Compression, System.Windows.Forms, System.Web.Services
			, "b03f5f7f11d50a3a" // mscorlib, System, System.Runtime.Serialization
			, "89845dcd8080cc91" // System.Web.Mvc
			, "cc7b13ffcd2ddd51" // Microsoft.VisualStudio.QualityTools.UnitTestFramework
		} );

		/// <summary>
		/// Matched against simple names exactly and case-sensitively.
		/// </summary>
		private static readonly IList<string> _branomexAssemblyNames = new List<string>( new string[] { 
			"BranoMex.SDK",
			"BranoMex.SDK.Server",
			"BranoMex.SDK.ZeroConf"
		} );

		public static string GetAssemblyPublicKeyToken( Assembly assembly )
		{
			StringBuilder text = new StringBuilder( 16 );
			byte[] tokenBytes = assembly.GetName().GetPublicKeyToken();
			// Each token byte becomes two lowercase hex digits, so an 8-byte token gives 16
			// characters. A token with no bytes gives no digits and matches no listed key.
			for (int i = 0; i < tokenBytes.Length; i++)
				text.AppendFormat( CultureInfo.InvariantCulture, "{0:x2}", tokenBytes[i] );
			return text.ToString();
		}

		public static bool IsCoreFrameworkAssembly( Assembly assembly )
		{
			string token = GetAssemblyPublicKeyToken( assembly );
			return _frameworkKeys.Contains( token );
		}

		private static bool IsBranoMexSdkAssembly( Assembly assembly )
		{
			return _branomexAssemblyNames.Contains( assembly.GetName().Name );
		}

		public static ICollection<Assembly> GetUserAssemblies( bool filterSdkAssemblies )
		{
			IList<Assembly> result = new List<Assembly>();
			// A snapshot of what is loaded now; assemblies loaded later are not included.
			Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
			foreach (Assembly assembly in assemblies)
			{
				if (IsCoreFrameworkAssembly( assembly ) || (filterSdkAssemblies && IsBranoMexSdkAssembly( assembly )))
					continue;
				result.Add( assembly );
			}
			return result;
		}

		public static Type FindAnyType( Assembly assembly, Type attributeType, Type parentType )
		{
			if (assembly == null)
				throw new ArgumentNullException( "assembly" );
			foreach (Type type in GetExportedTypes( assembly ))
			{
				// A null filter skips its check. parentType itself qualifies because
				// IsAssignableFrom is true for the same type.
				if (parentType != null && !parentType.IsAssignableFrom( type ))
					continue;
				if (attributeType != null && !TypeHelpers.IsAttributeDefined( type, attributeType, false ))
					continue;
				return type;
			}
			return null;
		}

		public static Type FindAnyType( Type attributeType, Type parentType )
		{
			Assembly assembly = Assembly.GetEntryAssembly();
			// GetEntryAssembly can return null, for example under an unmanaged host, so this
			// returns null instead of throwing.
			if (assembly == null)
				return null;
			return FindAnyType( assembly, attributeType, parentType );
		}

		public static void PreserveStackTrace( Exception ex )
		{
			StreamingContext ctx = new StreamingContext( StreamingContextStates.CrossAppDomain );
			ObjectManager manager = new ObjectManager( null, ctx );
			// A null ex throws here, before the try block.
			SerializationInfo si = new SerializationInfo( ex.GetType(), new FormatterConverter() );

			try
			{
				// Round-trips the exception through its own GetObjectData and an ObjectManager
				// fixup on the same instance. Any failure here is swallowed.
				ex.GetObjectData( si, ctx );
				manager.RegisterObject( ex, 1L, si );
				manager.DoFixups();
			}
			catch (Exception)
			{ }
		}

		public static IEnumerable<Type> GetExportedTypes( Assembly assembly )
		{
			// Dynamic assemblies are skipped up front because GetExportedTypes is not supported on
			// them.
			if (IsDynamicAssembly(assembly))
				return new Type[] {};

			try
			{
				return assembly.GetExportedTypes();
			}
			catch (NotSupportedException) // Silverlight
			{
				return new Type[] { };
			}
			catch (TypeLoadException) // Mono
			{
				return new Type[] { };
			}
			catch (FileNotFoundException)
			{
				return new Type[] { };
			}
			catch (Exception ex)
			{
				// A ReflectionTypeLoadException throws away even the types that did load; any
				// other exception is rethrown.
				if (ex is ReflectionTypeLoadException)
					return new Type[] { };
				if (ex is FileLoadException)
				    return new Type[] { };
				throw;
			}
		}

		public static bool IsDynamicAssembly( Assembly assembly )
		{
			// This is for .Net 4
			if (assembly.ManifestModule is ModuleBuilder)
				return true;

			// Reached only when the ModuleBuilder check fails; after that, the cached property
			// decides, and its absence means false.
			if (!_dynamicPropertyCheckPerformed)
				LoadAssemblyIsDynamicProperty();

			if (_dynamicProperty == null)
				return false;

			return (Boolean)_dynamicProperty.GetValue( assembly, null );
		}


		private static void LoadAssemblyIsDynamicProperty()
		{
			_dynamicProperty = typeof(Assembly).GetProperty( "IsDynamic", BindingFlags.Instance | BindingFlags.Public );
			_dynamicPropertyCheckPerformed = true;
		}
	}
}
