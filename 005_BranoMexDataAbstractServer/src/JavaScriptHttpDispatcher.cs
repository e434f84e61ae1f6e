/*
 * Extends the SDK's JavaScript HTTP dispatcher so that it also searches this assembly for embedded
 * resources. While ServeDAJavaScript is true, it also reports DataAbstract.js and
 * DataAbstract4_Intf.js as available.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.ComponentModel;

namespace BranoMex.DataAbstract.Server
{
	public class JavaScriptHttpDispatcher : BranoMex.SDK.Server.JavaScriptHttpDispatcher
	{
		bool _serveDAJavaScript;

		protected override Assembly[] ResourceAssemblies
		{
			get
			{
				var assemblies = new List<Assembly>(base.ResourceAssemblies);
				assemblies.Add(Assembly.GetExecutingAssembly());
				return assemblies.ToArray();
			}
		}

		/// <summary>
		/// The base resources are checked first; the two script names are then matched ignoring
		/// case.
		/// </summary>
		protected override bool IsFileContainedInResource(string filename)
		{
			var result = base.IsFileContainedInResource(filename);
			if (result)
				return true;
			return (_serveDAJavaScript && (string.Equals(filename, "DataAbstract.js", StringComparison.OrdinalIgnoreCase) || string.Equals(filename, "DataAbstract4_Intf.js", StringComparison.OrdinalIgnoreCase)));
		}

		/// <summary>
		/// The option is on by default, which matches the DefaultValue attribute on
		/// ServeDAJavaScript.
		/// </summary>
		public JavaScriptHttpDispatcher()
			: base()
		{
			_serveDAJavaScript = true;
		}

		[Category("Options")]
		[DefaultValue(true)]
		public bool ServeDAJavaScript
		{
			get
			{
				return _serveDAJavaScript;
			}
			set
			{
				_serveDAJavaScript = value;
			}
		}
	}
}
