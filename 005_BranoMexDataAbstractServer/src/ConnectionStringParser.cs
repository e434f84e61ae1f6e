/*
 * Splits connection strings of the form driver?key=value;... into a registered data provider, its
 * database profile, a case-insensitive parameter map and an optional command timeout. It can also
 * turn such a map back into a provider-native string. Rebuilding renames the server, database,
 * user and password keys through the provider's profile mapping, replaces AuxDriver with the
 * provider's own driver parameter and drops CommandTimeout.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using BranoMex.SDK;
using BranoMex.DataAbstract;
using BranoMex.DataAbstract.Server;

namespace BranoMex.DataAbstract.Server
{
	public static class ConnectionStringParser
	{
		public const string UserIDParamName = "User ID",
			PasswordParamName = "Password",
			AuxDriverParamName = "AuxDriver",
			CommandTimeoutParamName = "CommandTimeout";

		/// <summary>
		/// Only the first question mark splits the string, so Drv?Server=s;Database=d yields driver
		/// Drv and two parameters. AuxDriver names the profile only for driver-based providers;
		/// other providers look up an empty profile name. Every failure throws, so any return is
		/// true. A missing CommandTimeout keeps the caller's commandTimeout, while an unparsable
		/// one resets it to 0 through TryParse.
		/// </summary>
		public static bool Parse(string connectionString,
			out string driverName,
			out DataProviderInfo dataProviderInfo,
			out DatabaseProfile databaseProfile,
			out IDictionary<string, string> parameters,
			ref int commandTimeout)
		{
			int pQuest = connectionString.IndexOf('?');
			if (pQuest < 0)
				throw new ArgumentException("Provided Conection String is not vaild. It should contain driver name separated with ?", "connectionString");
			driverName = connectionString.Substring(0, pQuest);
			dataProviderInfo = null;
			databaseProfile = null;
			if (!Configuration.DataProviders.FindItem(driverName, out dataProviderInfo))
				throw new DAException("Unknown driver {0}", driverName);
			string cp = connectionString.Substring(connectionString.IndexOf('?') + 1);
			if (string.IsNullOrEmpty(cp))
				throw new DAException("Data provider parameters not provided");
			var semParams = new SemicolonSeparatedString(cp);
			if (semParams.IsMisformed)
				throw new DAException("Cannot parse connection parameters: {0}", cp);
			string profileName = dataProviderInfo.DriverBased ? semParams[AuxDriverParamName] : "";
			try
			{
				databaseProfile = dataProviderInfo.FindProfile(profileName);
			}
			catch (Exception e)
			{
				throw new DAException("Cannot find database profile " + profileName, e);
			}
			string sTimeout = semParams[CommandTimeoutParamName] ?? semParams[CommandTimeoutParamName];
			if (!string.IsNullOrEmpty(sTimeout))
				Int32.TryParse(sTimeout, NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture,
					out commandTimeout);
			parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			var values = semParams.GetAllValues();
			if (values != null)
			{
				foreach (var pair in values)
				{
					parameters.Add(pair.Key, pair.Value);
				}
			}
			return true;
		}

		/// <summary>
		/// The profile mapping comes from AuxDriver when it is present, otherwise from the
		/// provider's default. Keys are compared upper-cased against SERVER, DATABASE, USERID and
		/// PASSWORD, so a key written with a space, such as User ID, passes through unchanged.
		/// </summary>
		public static string BuildProviderConnectionString(DataProviderInfo dataProviderInfo,
			IDictionary<string, string> parameters)
		{
			ProfileMapping pm;
			if (!parameters.ContainsKey(AuxDriverParamName))
				pm = dataProviderInfo.DefaultProfileMapping;
			else
				pm = dataProviderInfo.FindProfileMapping(parameters[AuxDriverParamName]);
			var newParams = new StringBuilder();
			if (parameters != null)
			{
				foreach (var pair in parameters)
				{
					var pName = pair.Key;
					string pValue = pair.Value;

					switch (pName.ToUpperInvariant())
					{
						case "SERVER":
							if (pm != null)
								pName = pm.MapServer;
							break;
						case "DATABASE":
							if (pm != null)
								pName = pm.MapDatabase;
							break;
						case "USERID":
							pName = pm == null ? UserIDParamName : pm.MapUserID;
							break;
						case "PASSWORD":
							pName = pm == null ? PasswordParamName : pm.MapPassword;
							break;
						// When a DSN parameter is present, the driver entry is left out entirely.
						// Otherwise the matching driver profile's value replaces the profile name.
						case "AUXDRIVER":
							if (parameters.ContainsKey("DSN"))
								continue;
							pName = dataProviderInfo.OriginalDriverParamName;
							var profile = dataProviderInfo.DriverProfiles[pValue];
							if (profile != null)
								pValue = profile.Value;
							break;
					}
					// A mapping that yields an empty name drops the parameter.
					if (string.IsNullOrEmpty(pName))
						continue;
					if (pName == CommandTimeoutParamName)
						continue;
					newParams.Append(pName);
					// A key with no value is written without an equals sign. With no mapping,
					// Server=s plus an empty Flag gives Server=s;Flag;.
					if (!string.IsNullOrEmpty(pValue))
					{
						newParams.Append('=');
						newParams.Append(pValue);
					}
					newParams.Append(';');
				}
			}
			return newParams.ToString();
		}
	}
}
