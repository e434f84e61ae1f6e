/*
 * Keeps the product title and description as shared static state, seeded from resource values and
 * replaceable through the one-argument overloads, and formats the version of the assembly that
 * defines IdeServices.
 */
using System;
using System.Resources;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Reflection;

namespace AddinManagement {
	public static class ApplicationInfo {
		static string _title = BranoMex.Everwood.Properties.Resources.GetProductName;
		static string _description = BranoMex.Everwood.Properties.Resources.GetDescription;

		public static string GetAssemblyVersion() {
			var version = typeof(BranoMex.Everwood.IdeServices).Assembly.GetName().Version;
			return version.Major + "." + version.Minor + "." + version.Build + "." + version.Revision;
		}

		public static string ProductName() => _title;
		public static void ProductName(string value) => _title = value;

		public static string ProductDescription() => _description;
		public static void ProductDescription(string value) => _description = value;
	}
}
