/*
 * Reads one data-provider entry from an XML configuration node and exposes its settings, its
 * profile mappings and a lazily loaded ADO.NET DbProviderFactory. The DataProviderInfo constructor
 * walks the node's children once. It fills either a single catch-all "*" ProfileMapping (from a
 * Profile element) or a set of named mappings (from ProfileMappings), and the constructor rejects
 * combining the two. FindProfileMapping and GetProfileMapping choose a mapping by driver name, and
 * ProfileMapping.Profile resolves its profile name against Configuration.DatabaseProfiles.
 * GetFactory loads the driver assembly by reflection and caches the result, and Validated and
 * ValidationError trigger that load on first read and remember the outcome.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using BranoMex.Common.Collections;
using BranoMex.Common.Xml;
using BranoMex.SDK.Helpers;
using BranoMex.SDK.Server;

namespace BranoMex.DataAbstract.Server
{
	/// <summary>
	/// Links a driver name and match value to a database profile name, and holds the
	/// connection-string key names used for database, server, user ID and password.
	/// </summary>
	public class ProfileMapping : INamedObject
	{
		private INameChangeNotification fNameChangeNotification;

		private string fName;

		private readonly string fValue;
		private readonly string fProfileName;
		private readonly string fDefaultAuxParams;

		private string fMapDatabase;
		private string fMapServer;
		private string fMapUserID;
		private string fMapPassword;

		/// <summary>
		/// Looked up on every read and never cached. For the "*" mapping built from a Profile
		/// element, fName is "*", so a failed lookup reports driver "*".
		/// </summary>
		public DatabaseProfile Profile
		{
			get
			{
				DatabaseProfile lProfile;
				if (!Configuration.DatabaseProfiles.FindItem(fProfileName, out lProfile))
					throw new DAConfigurationException("Cannot find database profile for driver " + fName);
				return lProfile;
			}
		}

		/// <summary>
		/// The four key names start at "Database", "Server", "User ID" and "Password";
		/// configuration may overwrite them afterwards through the Map* setters.
		/// </summary>
		public ProfileMapping(string name, string value, string profileName, string defaultAuxParams)
		{
			fMapDatabase = "Database";
			fMapServer = "Server";
			fMapUserID = "User ID";
			fMapPassword = "Password";

			fName = name;
			fValue = value;
			fProfileName = profileName;
			fDefaultAuxParams = defaultAuxParams;
		}

		public INameChangeNotification NameChangeNotification
		{
			get { return fNameChangeNotification; }
			set { fNameChangeNotification = value; }
		}

		public string Name
		{
			get { return fName; }
			set { fName = value; }
		}

		public string Value => fValue;

        public string ProfileName => fProfileName;

        public string DefaultAuxParams => fDefaultAuxParams;

        public string MapDatabase
		{
			get { return fMapDatabase; }
			set { fMapDatabase = value; }
		}

		public string MapServer
		{
			get { return fMapServer; }
			set { fMapServer = value; }
		}

		public string MapUserID
		{
			get { return fMapUserID; }
			set { fMapUserID = value; }
		}

		public string MapPassword
		{
			get { return fMapPassword; }
			set { fMapPassword = value; }
		}
	}




	/// <summary>
	/// Creates connections and command builders from stored types through their parameterless
	/// constructors. Each call returns a new instance, and the cast throws if a type does not
	/// derive from the expected base.
	/// </summary>
	internal sealed class DefaultDbProviderFactory : DbProviderFactory
	{
		private readonly Type _connectionType;
		private readonly Type _commandBuilderType;

		public DefaultDbProviderFactory(Type connectionType, Type commandBuilderType)
		{
			_connectionType = connectionType;
			_commandBuilderType = commandBuilderType;
		}

		public override DbCommandBuilder CreateCommandBuilder()
		{
			return (DbCommandBuilder)Activator.CreateInstance(_commandBuilderType);
		}

		public override DbConnection CreateConnection()
		{
			return (DbConnection)Activator.CreateInstance(_connectionType);
		}
	}

	public class DataProviderInfo : NamedObject, INamedObject
	{
		/// <summary>
		/// Stays null until a load succeeds. A failed load leaves it null, so the next GetFactory
		/// call tries the whole assembly load again.
		/// </summary>
		private DbProviderFactory fCachedFactory;
		private List<string> fOptionalParams;
		private NamedObjectCollection<ProfileMapping> fDriverProfiles;
		/// <summary>
		/// fValidationCompleted guards the lazy factory check, and fValidated and fValidationError
		/// hold the check's last result.
		/// </summary>
		private bool fValidationCompleted;
		private bool fValidated;
		private string fValidationError;

		private readonly string fAssemblyName;

		private readonly string fProviderName;

		private readonly string fFactoryClassName;

		private readonly string fConnectionClassName;

		private readonly string fCommandBuilderClassName;

		private readonly string fDescription;

		private string fOriginalDriverParamName;
		private readonly bool fIsDriverBased;
		private readonly ParameterHandling fParameterHandling;

		private string fParameterSQLSymbol;
		private string fParameterNameSymbol;

		/// <summary>
		/// Runs ValidateDbFactory only while fValidationCompleted is false, which is the case after
		/// construction and after a passing Validate. Later reads return the stored result.
		/// </summary>
		private bool GetValidated()
		{
			if (!fValidationCompleted)
				ValidateDbFactory();
			return fValidated;
		}
		private string GetValidationError()
		{
			if (!fValidationCompleted)
				ValidateDbFactory();
			return fValidationError;
		}

		/// <summary>
		/// Picks the first exported type assignable to DbProviderFactory, in whatever order
		/// GetExportedTypes yields, without consulting FactoryClassName. It then prefers a static
		/// "Instance" field, then a static "Instance" property, and only as a last step constructs
		/// a new factory.
		/// </summary>
		private DbProviderFactory GetFactoryNonCached()
		{
			if (string.IsNullOrEmpty(fAssemblyName))
				throw new DAConfigurationException(Name + ": Database driver assembly not configured");

			Assembly CoreAssembly;
			try
			{
				CoreAssembly = Assembly.Load(fAssemblyName);
			}
			catch (Exception e)
			{
				// The message carries the configured CorePackageNotFoundText so the operator sees
				// the provider's own install hint, followed by the full exception text.
				throw new DAConfigurationException(Name + ": Cannot load database driver assembly (" + fAssemblyName + "): \r\n" + fDriverNotFoundText + "\r\n" + e.ToString());
			}

			IEnumerable<Type> lExportedTypes = ReflectionHelpers.GetExportedTypes(CoreAssembly);
			var lFactoryType = lExportedTypes.FirstOrDefault(t => typeof(DbProviderFactory).IsAssignableFrom(t));
			if (lFactoryType == null)
				throw new DAConfigurationException(Name + ": Cannot find Provider Factory in the loaded database driver assembly (" + fAssemblyName + ")");

			System.Reflection.FieldInfo lFactoryField = lFactoryType == null ? null : lFactoryType.GetField("Instance");
			object lFactoryInstance = lFactoryField == null ? null : lFactoryField.GetValue(null);
			DbProviderFactory lFactory = lFactoryInstance as DbProviderFactory;
			if (lFactory != null)
				return lFactory;

			PropertyInfo lFactoryProperty = lFactoryType == null ? null : lFactoryType.GetProperty("Instance");
			lFactoryInstance = lFactoryProperty == null ? null : lFactoryProperty.GetValue(null, null);
			lFactory = lFactoryInstance as DbProviderFactory;
			if (lFactory != null)
				return lFactory;

			// No shared instance is exposed, so create a new one.
			return (DbProviderFactory)Activator.CreateInstance(lFactoryType);
		}

		/// <summary>
		/// Here "validation" means actually loading the factory. Every exception is caught and
		/// turned into a message, so reading Validated or ValidationError does not throw. A success
		/// also primes fCachedFactory through GetFactory.
		/// </summary>
		protected virtual void ValidateDbFactory()
		{
			try
			{
				var dummy = this.GetFactory();
				fValidated = true;
				fValidationError = null;
			}
			catch (Exception e)
			{
				fValidated = false;
				fValidationError = string.Format("DataProvider \"{0}\" cannot be loaded. {1}", Name, e.Message);
			}
			fValidationCompleted = true;
		}

		/// <summary>
		/// The provider's name is the XML element name itself, and children with unrecognised names
		/// are ignored. Child order matters: ParamMappings or ParamAliases directly under the
		/// provider must follow a Profile element, because they edit the "*" mapping that the
		/// Profile element creates.
		/// </summary>
		public DataProviderInfo(XmlNode aXmlNode, INameChangeNotification aNameChangeNotification)
			: base(aXmlNode.Name, aNameChangeNotification)
		{
			fDriverProfiles = new NamedObjectCollection<ProfileMapping>();
			fOptionalParams = new List<string>();
			foreach (XmlNode lNode in aXmlNode.ChildNodes)
			{
				switch (lNode.Name)
				{
					case "CorePackageAssemblyName":
						fAssemblyName = NodeHelper.GetValueOrInnerAsString(lNode);
						break;

					case "ProviderName":
						fProviderName = NodeHelper.GetValueOrInnerAsString(lNode);
						break;

					case "FactoryClassName":
						fFactoryClassName = NodeHelper.GetValueOrInnerAsString(lNode);
						break;

					case "ConnectionClassName":
						fConnectionClassName = NodeHelper.GetValueOrInnerAsString(lNode);
						break;

					case "ParameterHandling":
						// The Type attribute is parsed case-insensitively and defaults to ByName,
						// and an unknown value makes Enum.Parse throw. Without a ParameterHandling
						// element, fParameterSQLSymbol stays null and Validate later reports it
						// missing.
						var lType = NodeHelper.GetValueAsString(lNode.Attributes["Type"], ParameterHandling.ByName.ToString());
						fParameterHandling = (ParameterHandling)Enum.Parse(typeof(ParameterHandling), lType, true);
						fParameterSQLSymbol = NodeHelper.GetValueAsString(lNode.Attributes["SQLSymbol"], "@");
						fParameterNameSymbol = NodeHelper.GetValueAsString(lNode.Attributes["NameSymbol"], "@");
						break;

					case "CommandBuilderClassName":
						fCommandBuilderClassName = NodeHelper.GetValueOrInnerAsString(lNode);
						break;

					case "Description":
						fDescription = NodeHelper.GetValueOrInnerAsString(lNode);
						break;

					// A Profile element creates the single catch-all mapping, with name and value
					// "*". Here lType is reused to hold the DefaultAuxParams attribute, which
					// defaults to "". A second Profile element, or one after ProfileMappings,
					// throws.
					case "Profile":
						if ((this.fIsDriverBased) || (this.DriverProfiles.Count > 0))
							throw new DAConfigurationException("Unexpected configuration setting " + aXmlNode + "." + lNode.Name);
						fIsDriverBased = false;
						fOriginalDriverParamName = "";
						lType = NodeHelper.GetValueAsString(lNode.Attributes["DefaultAuxParams"], "");
						var lProfileName = NodeHelper.GetValueOrInnerAsString(lNode);
						var lMapping = new ProfileMapping("*", "*", lProfileName, lType);
						this.DriverProfiles.Add(lMapping);
						break;

					case "NewConnectionHelpText":
						// The raw inner XML is kept untrimmed, unlike CorePackageNotFoundText
						// below, which is trimmed.
						fNewConnectionHelpText = lNode.InnerXml == null ? "" : lNode.InnerXml;
						break;

					case "CorePackageNotFoundText":
						fDriverNotFoundText = lNode.InnerXml == null ? null : lNode.InnerXml.Trim();
						break;

					// Each attribute missing from the element resets its key to the default. For
					// example, <ParamAliases UserID="UID"/> sets MapUserID to "UID" and sets the
					// other three back to "Database", "Server" and "Password".
					case "ParamMappings":
					case "ParamAliases":
						if (this.fIsDriverBased || (this.DriverProfiles.Count == 0))
							throw new DAConfigurationException("Unexpected configuration setting " + aXmlNode + "." + lNode.Name);
						lMapping = this.DefaultProfileMapping;
						lMapping.MapDatabase = NodeHelper.GetValueAsString(lNode.Attributes["Database"], "Database");
						lMapping.MapServer = NodeHelper.GetValueAsString(lNode.Attributes["Server"], "Server");
						lMapping.MapUserID = NodeHelper.GetValueAsString(lNode.Attributes["UserID"], "User ID");
						lMapping.MapPassword = NodeHelper.GetValueAsString(lNode.Attributes["Password"], "Password");
						break;

					// Marks the provider as driver based and takes the Match attribute, defaulting
					// to "Driver", as OriginalDriverParamName. Only "Mapping" children count. For
					// example, <Mapping Name="A" Profile="P1"/> yields Name "A", Value "A" (Value
					// falls back to Name) and profile name "P1". Inside a mapping, ParamAliases
					// wins over ParamMappings.
					case "ProfileMappings":
						if (this.DriverProfiles.Count > 0)
							throw new DAConfigurationException("Unexpected configuration setting " + aXmlNode + "." + lNode.Name);
						fIsDriverBased = true;
						fOriginalDriverParamName = NodeHelper.GetValueAsString(lNode.Attributes["Match"], "Driver");
						if (lNode != null)
							foreach (XmlNode lProfileMappingNode in lNode)
								if (lProfileMappingNode.Name == "Mapping")
								{
									lType = NodeHelper.GetValueAsString(lProfileMappingNode.Attributes["Name"]);
									lProfileName = NodeHelper.GetValueAsString(lProfileMappingNode.Attributes["Value"], lType);
									var lProfileMatchValue = NodeHelper.GetValueAsString(lProfileMappingNode.Attributes["Profile"]);
									var lDefaultAuxParams = NodeHelper.GetValueAsString(lProfileMappingNode.Attributes["DefaultAuxParams"]);
									lMapping = new ProfileMapping(lType, lProfileName, lProfileMatchValue, lDefaultAuxParams);
									XmlNode lMappingsNode = lProfileMappingNode.SelectSingleNode("ParamAliases");
									if (lMappingsNode == null)
										lMappingsNode = lProfileMappingNode.SelectSingleNode("ParamMappings");
									if (lMappingsNode != null)
									{
										lMapping.MapDatabase = NodeHelper.GetValueAsString(lMappingsNode.Attributes["Database"], "Database");
										lMapping.MapServer = NodeHelper.GetValueAsString(lMappingsNode.Attributes["Server"], "Server");
										lMapping.MapUserID = NodeHelper.GetValueAsString(lMappingsNode.Attributes["UserID"], "User ID");
										lMapping.MapPassword = NodeHelper.GetValueAsString(lMappingsNode.Attributes["Password"], "Password");
									}
									DriverProfiles.Add(lMapping);
								}
						break;

					// Only element children are read, each becoming "Name=Value" with missing
					// attributes treated as "". An element with neither attribute therefore adds
					// "=".
					case "OptionalParameters":
						if (lNode != null)
							foreach (XmlNode lOptionalParamNode in lNode)
							{
								if (lOptionalParamNode.NodeType != XmlNodeType.Element)
									continue;
								OptionalParams.Add(NodeHelper.GetValueAsString(lOptionalParamNode.Attributes["Name"], "") + "=" + NodeHelper.GetValueAsString(lOptionalParamNode.Attributes["Value"], ""));
							}
						break;
				}
			}
			// Makes the first read of Validated or ValidationError perform the factory load.
			fValidationCompleted = false;
		}

		/// <summary>
		/// Checks the configuration's structure rather than the driver. All problems are gathered
		/// into one message, recorded as the validation result and thrown together. On success, the
		/// stored factory check is discarded so that the next Validated read reloads it.
		/// </summary>
		public virtual void Validate()
		{
			var msg = new StringBuilder();

			if (string.IsNullOrEmpty(fParameterSQLSymbol))
				msg.AppendLine("ParameterSQLSymbol missing");

			if (fIsDriverBased)
			{
				if (string.IsNullOrEmpty(fOriginalDriverParamName))
					msg.AppendLine("OriginalDriverParamName missing");
				if (this.DriverProfiles.Count == 0)
					msg.AppendLine("Driver based providers require DriverProfile items");
			}
			else
			{
				// A non-driver-based provider needs exactly the one "*" mapping, so a provider
				// with no Profile element fails here.
				if (this.DriverProfiles.Count != 1)
					msg.AppendLine("Non driver based providers cannot have DriverProfile items");
			}

			if (msg.Length > 0)
			{
				fValidationCompleted = true;
				fValidated = false;
				fValidationError = string.Format("DataProvider \"{0}\" is not configured correctly. {1}", Name, msg.ToString());
				throw new DAConfigurationException(fValidationError);
			}
			fValidationCompleted = false;
		}

		public DatabaseProfile FindProfile(string aDriverName = "")
		{
			return this.FindProfileMapping(aDriverName).Profile;
		}

		/// <summary>
		/// For a non-driver-based provider, aDriverName is ignored and the "*" mapping is returned.
		/// For a driver-based provider, the lookup uses the mapping's Name (not its Value), and
		/// null is returned when no mapping matches.
		/// </summary>
		public ProfileMapping FindProfileMapping(string aDriverName = "")
		{
			if (!this.fIsDriverBased)
				return this.DefaultProfileMapping;
			else if (fDriverProfiles.Contains(aDriverName))
				return this.DriverProfiles[aDriverName];
			else
				return default(ProfileMapping);
		}

		public DatabaseProfile GetProfile(string aDriverName = "")
		{
			return this.GetProfileMapping(aDriverName).Profile;
		}

		/// <summary>
		/// Turns the null result for an unmatched driver into a DAConfigurationException that names
		/// the driver.
		/// </summary>
		public ProfileMapping GetProfileMapping(string aDriverName = "")
		{
			var lProfile = this.FindProfileMapping(aDriverName);
			if (lProfile == null)
				throw new DAConfigurationException("No profile mapping found for " + aDriverName + ".");
			return lProfile;
		}

		/// <summary>
		/// Exceptions from the load propagate to the caller and nothing is cached, so only a
		/// successful load is reused.
		/// </summary>
		public DbProviderFactory GetFactory()
		{
			if (fCachedFactory != null)
				return fCachedFactory;

			var lFactory = GetFactoryNonCached();

			fCachedFactory = lFactory;

			return lFactory;
		}

		public string AssemblyName
		{
			get { return fAssemblyName; }
		}

		public string ProviderName
		{
			get { return fProviderName; }
		}

		public string FactoryClassName
		{
			get { return fFactoryClassName; }
		}

		public string ConnectionClassName
		{
			get { return fConnectionClassName; }
		}

		public string CommandBuilderClassName
		{
			get { return fCommandBuilderClassName; }
		}

		public string Description
		{
			get { return fDescription; }
		}

		public string OriginalDriverParamName
		{
			get { return fOriginalDriverParamName; }
		}

		/// <summary>
		/// Returns the "*" entry added for a Profile element. A driver-based provider has such an
		/// entry only if one of its Mapping elements is named "*".
		/// </summary>
		public ProfileMapping DefaultProfileMapping
		{
			get { return this.DriverProfiles["*"]; }
			
		}

		public bool DriverBased
		{
			get { return fIsDriverBased; }
		}

		public ParameterHandling ParameterHandling
		{
			get { return fParameterHandling; }
		}

		public string ParameterSQLSymbol
		{
			get { return fParameterSQLSymbol; }
		}

		public string ParameterNameSymbol
		{
			get { return fParameterNameSymbol; }
		}

		public NamedObjectCollection<ProfileMapping> DriverProfiles
		{
			get { return fDriverProfiles; }
		}

		/// <summary>
		/// Holds "Name=Value" strings in document order.
		/// </summary>
		public List<string> OptionalParams
		{
			get { return fOptionalParams; }
		}

		private readonly string fNewConnectionHelpText;
		public string NewConnectionHelpText
		{
			get { return fNewConnectionHelpText; }
		}

		private readonly string fDriverNotFoundText;
		public string DriverNotFoundText
		{
			get { return fDriverNotFoundText; }
		}

		public bool Validated => GetValidated();

        public string ValidationError => GetValidationError();

	}
}
