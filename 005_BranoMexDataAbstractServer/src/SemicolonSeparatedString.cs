using System;
using System.Collections.Generic;
using System.Text;

namespace BranoMex.SDK
{
	/// <summary>
	/// "Key=Value;Key2=Value2" text read as named values (keys without case), in the order written.
	/// Used for connection strings and login strings.
	/// </summary>
	public class SemicolonSeparatedString
	{
		private readonly List<KeyValuePair<string, string>> fValues = new List<KeyValuePair<string, string>>();

		public SemicolonSeparatedString()
		{
		}

		public SemicolonSeparatedString(string value)
		{
			foreach (string part in (value ?? "").Split(';'))
			{
				if (part.Trim().Length == 0)
					continue;
				int eq = part.IndexOf('=');
				string key = (eq < 0 ? part : part.Substring(0, eq)).Trim();
				if (key.Length == 0)
				{
					IsMisformed = true;
					continue;
				}
				this[key] = eq < 0 ? "" : part.Substring(eq + 1).Trim();
			}
		}

		public bool IsMisformed { get; private set; }

		/// <summary>The value of the key, or null when it is absent; setting null removes the key.</summary>
		public string this[string key]
		{
			get
			{
				int i = IndexOf(key);
				return i < 0 ? null : fValues[i].Value;
			}
			set
			{
				int i = IndexOf(key);
				if (value == null)
				{
					if (i >= 0)
						fValues.RemoveAt(i);
				}
				else if (i < 0)
					fValues.Add(new KeyValuePair<string, string>(key, value));
				else
					fValues[i] = new KeyValuePair<string, string>(fValues[i].Key, value);
			}
		}

		private int IndexOf(string key)
		{
			return fValues.FindIndex(p => String.Equals(p.Key, key, StringComparison.OrdinalIgnoreCase));
		}

		public IDictionary<string, string> GetAllValues()
		{
			var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			foreach (var pair in fValues)
				result[pair.Key] = pair.Value;
			return result;
		}

		public override string ToString()
		{
			var result = new StringBuilder();
			foreach (var pair in fValues)
				result.Append(pair.Key).Append('=').Append(pair.Value).Append(';');
			return result.ToString();
		}
	}
}
