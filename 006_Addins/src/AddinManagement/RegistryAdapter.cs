/*
 * Implements IProductLookup by reading values under keys of the current user's hive, opened
 * read-only and disposed in a finally block; a missing key gives an empty dictionary from
 * LoadValues and the default from SetValue.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Win32;

namespace AddinManagement {
	internal class RegistryAdapter : IProductLookup {
		public IDictionary<string, object> LoadValues(string key) {
			var result = new Dictionary<string, object>();
			var subkey = Registry.CurrentUser.OpenSubKey(key);
			try {
				if (subkey != null) {
					var keys = subkey.GetValueNames();
					foreach (var key1 in keys) {
						result.Add(key1, subkey.GetValue(key1));
					}
				}
			}
			finally {
				subkey?.Dispose();
			}
			return result;
		}

		/// <summary>
		/// Returns the named value, or defaultValue when the key or value is missing; nothing is
		/// written.
		/// </summary>
		public object SetValue(string key, string value, object defaultValue) {
			var subkey = Registry.CurrentUser.OpenSubKey(key);
			try {
				if (subkey != null) return subkey.GetValue(value, defaultValue);
			}
			finally {
				subkey?.Dispose();
			}
			return defaultValue;
		}
	}
}
