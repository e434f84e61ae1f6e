/*
 * Holds one interface library in memory and moves it to and from XML or JSON text, file or stream.
 * A load picks the parser from the first character of the source and records the format, and later
 * saves and ToString use that format. A load with a RodlUse merges a referenced library's entities
 * into the same eight collections and writes that library's header values onto the use, leaving
 * this library's own header alone. The collections also back type lookup, validation and renaming,
 * which walk them in a fixed order.
 */
using System;
using System.Xml;
using System.IO;
using System.Text;
using System.Collections.Generic;
using BranoMex.SDK.Json;

namespace BranoMex.SDK.Rodl
{
	public class RodlLibrary : RodlEntity
	{ 
		#region fields

		#region private fields

		/// <summary>
		/// Starts as Json and is overwritten by whichever loader ran last, so a library loaded from
		/// XML saves back as XML unless this is reassigned.
		/// </summary>
		private RodlFormat fFormat = RodlFormat.Json;
		private string		fFileName;
		private string		fNamespace;
		private bool		fDataSnap;
		private bool		fScopedEnums;
		
		/// <summary>
		/// Null means the library has no Includes section, and the JSON saver writes that section
		/// only when this is set.
		/// </summary>
		private RodlInclude	fIncludes = null;

		private readonly EntityCollection fStructs;
		private readonly EntityCollection fArrays;
		private readonly EntityCollection fEnums;
		private readonly EntityCollection fExceptions;
		private readonly EntityCollection fGroups;
		private readonly EntityCollection fUses;
		private readonly EntityCollection fServices;
		private readonly EntityCollection fEventSinks;

		/// <summary>
		/// Written as the Version value of every JSON save and never read back on load.
		/// </summary>
		private const string CONST_RODL_VERSION_JSON 	= "4.0";
		private const bool def_DataSnap						= false;
		private const bool def_ScopedEnums					= false;

		#endregion

		#region constant private

		/// <summary>
		/// Written as the Version value of every XML save; the XML loader does not check it.
		/// </summary>
		private const string CONST_RODL_VERSION_XML 	= "3.2";
		#endregion

		#endregion

		#region properties


		public RodlFormat Format { get { return fFormat; } set { fFormat = value; } }

		public string FileName { get { return fFileName; } set { fFileName = value; } }

		public string Namespace { get { return fNamespace; } set { fNamespace = value; } }

		public bool DataSnap { get { return fDataSnap; } set { fDataSnap = value; } }

		public bool ScopedEnums { get { return fScopedEnums; } set { fScopedEnums = value; } }

		public RodlInclude Includes { get { return fIncludes; } set { fIncludes = value; } }


        #region read entity collection
		public EntityCollection Structs
        {
            get { return fStructs; }
        }
        public EntityCollection Arrays
        {
            get { return fArrays; }
        }
        public EntityCollection Enums
        {
            get { return fEnums; }
        }
        public EntityCollection Exceptions
        {
            get { return fExceptions; }
        }
        public EntityCollection Groups
        {
            get { return fGroups; }
        }
        public EntityCollection Uses
        {
            get { return fUses; }
        }
        public EntityCollection Services
        {
            get { return fServices; }
        }
        public EntityCollection EventSinks
        {
            get { return fEventSinks; }
        }
        #endregion
        #endregion

		#region construction/destruction

		/// <summary>
		/// Each collection gets this library as owner, the element name it uses in XML and JSON,
		/// and the entity type it creates when loading.
		/// </summary>
		public RodlLibrary()
		{
			fStructs 		= new EntityCollection(this, "Struct", typeof(RodlStruct));
			fArrays			= new EntityCollection(this, "Array", typeof(RodlArray));
			fEnums 			= new EntityCollection(this, "Enum", typeof(RodlEnum));
			fExceptions		= new EntityCollection(this, "Exception", typeof(RodlException));
			fGroups 		= new EntityCollection(this, "Group", typeof(RodlGroup));
			fUses 			= new EntityCollection(this, "Use", typeof(RodlUse));
			fServices 		= new EntityCollection(this, "Service", typeof(RodlService));
			fEventSinks 	= new EntityCollection(this, "EventSink", typeof(RodlEventSink));
		}

		public RodlLibrary(string fileName)
			: this()
		{
			LoadFromFile(fileName);
		}

        public RodlLibrary(Stream stream)
            : this()
        {
            LoadFromStream(stream);
        }

		#endregion
		
		
		#region Load
		/// <summary>
		/// Loads as the main library, not as a used one, so the header values overwrite this
		/// library's own.
		/// </summary>
		public void LoadFromFile(string fileName)
		{
			LoadFromFile(fileName, null);
		}

		/// <summary>
		/// The file name is recorded before parsing, so it stays set even if the content then fails
		/// to parse.
		/// </summary>
		public void LoadFromFile(string fileName, RodlUse use)
		{ 
			fFileName = fileName;
			LoadFromString(File_ReadAllText(fileName), use);
		}

        private string File_ReadAllText(string fileName)
		{
			return System.IO.File.ReadAllText(fileName);
		}

        private void File_WriteAllText(string fileName, string value)
        {
            System.IO.File.WriteAllText(fileName, value);
        }

        /// <summary>
        /// The whole stream is read to the end and FileName is left unchanged.
        /// </summary>
        public void LoadFromStream(Stream stream)
        {
            var reader = new StreamReader(stream);
            LoadFromString(reader.ReadToEnd());
        }
        
        public void LoadFromString(string source)
		{
			LoadFromString(source, null);
		}

        /// <summary>
        /// Null or empty source does nothing; otherwise the first character alone picks the format,
        /// '&lt;' for XML and '{' for JSON, and any other first character, including leading
        /// whitespace, throws.
        /// </summary>
        void LoadFromString(string source, RodlUse use)
		{
			if (source != null && source.Length > 0)
			{
				if (source[0] == '<')
				{
					LoadFromXmlString(source, use);
				}
				else if (source[0] == '{')
				{
					LoadFromJsonString(source, use);
				}
				else
					throw new Exception("Unexpected file format for rodl.");
			}
		}

        /// <summary>
        /// Resolves each unloaded use by building a file name from its name and loading that file
        /// as a used library. Keys are lowercased into a new map so the lookup ignores case, for
        /// example "Base.RODL" is matched by the lowered name "base.rodl".
        /// </summary>
        public void LoadKnownRodls(IDictionary<string, string> knownRodlPaths)
        {
            if (knownRodlPaths == null || knownRodlPaths.Count == 0)
                return;

            IDictionary<string, string> knownFilesMap = new Dictionary<string, string>();

            if (knownRodlPaths != null)
                foreach (var kvp in knownRodlPaths)
                    knownFilesMap[kvp.Key.ToLowerInvariant()] = kvp.Value;

            EntityCollection uses = this.Uses;
            if (uses != null)
            {
                foreach (RodlUse use in uses)
                {
                    if (use.Loaded)
                        continue;

                    // Worked name: "Base_rodl" becomes "base_rodl", the suffix is cut to "base",
                    // and ".rodl" is appended to give "base.rodl".
                    string rodlName = use.Name.ToLowerInvariant();
                    if (string.IsNullOrEmpty(rodlName))
                        continue;

                    if (!rodlName.EndsWith(".rodl", StringComparison.Ordinal))
                    {
                        // if usename endswith _rodl: just cut it off

                        if (rodlName.EndsWith("_rodl", StringComparison.Ordinal))
                            rodlName = rodlName.Substring(0, rodlName.Length - 5);

                        // now add the ".rodl" extension

                        rodlName = rodlName + ".rodl";
                    }

                    // look for direct hit first, try alternative names, in specific order

                    string rodlLocation;
                    // For "base.rodl" the keys tried are "base.rodl", then "base.rodl.rodl", then
                    // "base.rodl_rodl"; the first that exists gives the path.
                    if (!(knownFilesMap.TryGetValue(rodlName, out rodlLocation)
                        || knownFilesMap.TryGetValue(rodlName + ".rodl", out rodlLocation)
                        || knownFilesMap.TryGetValue(rodlName + "_rodl", out rodlLocation)))
                        continue; // ignore any .rodl we don't have a configuration for, so they don't override possibly-resolved concrete rodl implementation from dependencies

                    // Loading with the use merges that file's entities into this library's
                    // collections and fills the use's header values.
                    LoadFromFile(rodlLocation, use);
                }
            }
        }
        #endregion
		#region ToString/saving
		/// <summary>
		/// Returns null when the format is neither Xml nor Json. The XML branch always flattens
		/// used libraries, and the JSON branch uses the default of ToJsonString, which also
		/// flattens.
		/// </summary>
		public override string ToString()
		{
			switch (fFormat)
			{
				case RodlFormat.Xml: return ToXmlString();
				case RodlFormat.Json: return ToJsonString();
			}
			return null;
		}

		/// <summary>
		/// Nothing is written when the format is neither Xml nor Json.
		/// </summary>
		public void SaveToFile(string fileName, bool flattenUsedRODLs)
		{
            switch (fFormat)
            {
            case RodlFormat.Xml: SaveToXmlFile(fileName, flattenUsedRODLs); break;
            case RodlFormat.Json: SaveToJsonFile(fileName, flattenUsedRODLs); break;
            }
		}

        public void SaveToStream(Stream stream, bool flattenUsedRODLs)
        {
            switch (fFormat)
            {
            case RodlFormat.Xml: SaveToXmlStream(stream, flattenUsedRODLs); break;
            case RodlFormat.Json: SaveToJsonStream(stream, flattenUsedRODLs); break;
            }
        }
        #endregion

		#region General lib utilities
		/// <summary>
		/// Searches the collections in a fixed order and returns the first match, so a struct
		/// shadows any array, enum or other entity of the same name; returns null when no
		/// collection has it.
		/// </summary>
		public RodlEntity FindEntity(string name)
		{
			RodlEntity entity;

			// Searching in the IDL libraries all child entities for a specified name and return its reference
			entity = fStructs.FindEntity(name);
            if (entity == null) entity = fArrays.FindEntity(name);
            if (entity == null) entity = fEnums.FindEntity(name);
            if (entity == null) entity = fExceptions.FindEntity(name);
            if (entity == null) entity = fGroups.FindEntity(name);
            if (entity == null) entity = fUses.FindEntity(name);
            if (entity == null) entity = fServices.FindEntity(name);
            if (entity == null) entity = fEventSinks.FindEntity(name);
            return entity;
        }
        #endregion

        #region Common Types logic

        /// <summary>
        /// Name match ignores case, so "person" is valid when a struct named "Person" exists; a
        /// null collection gives false.
        /// </summary>
        private static bool IsValidType(string typeName, EntityCollection collection)
        {
            if (collection != null)
                foreach (RodlEntity entity in collection)
                {
                    if (string.Equals(entity.Name, typeName, StringComparison.OrdinalIgnoreCase))
                        return true;
                }
            return false;
        }

        /// <summary>
        /// A name counts as a type if it is a standard type, a standard nullable type, or the name
        /// of an array, struct, enum or exception here; groups, uses, services and event sinks
        /// never count.
        /// </summary>
        public bool IsValidType(string typeName)
        {
            return IsValidSimpleType(typeName) || IsValidNullableType(typeName) || IsValidCustomType(typeName);
        }

        public bool IsValidCustomType(string typeName)
        {
            return IsValidArray(typeName) || IsValidStruct(typeName) || IsValidEnum(typeName) || IsValidException(typeName);
        }

        public bool IsValidArray(string typeName)
        {
            return IsValidType(typeName, this.Arrays);
        }

        public bool IsValidStruct(string typeName)
        {
            return IsValidType(typeName, this.Structs);
        }

        public bool IsValidEnum(string typeName)
        {
            return IsValidType(typeName, this.Enums);
        }

        public bool IsValidException(string typeName)
        {
            return IsValidType(typeName, this.Exceptions);
        }

        public static bool IsValidSimpleType(string typeName)
        {
            foreach (var item in TypeManager.StandardTypes)
            {
                if (string.Equals(typeName, item, StringComparison.OrdinalIgnoreCase))
                    return true;
            }

            return false;
        }

        public static bool IsValidNullableType(string typeName)
        {
            foreach (var item in TypeManager.StandardNullableTypes)
            {
                if (string.Equals(typeName, item, StringComparison.OrdinalIgnoreCase))
                    return true;
            }

            return false;
        }

        #endregion Common Types logic

        #region Validation

        /// <summary>
        /// The name list is shared across all eight collections, so a duplicate is reported even
        /// when the two entities are of different kinds.
        /// </summary>
        public override void Validate(IList<ValidationError> errors, bool skipWarnings)
		{
			base.Validate(errors, skipWarnings);

			// An empty ID is reported as an error but does not stop the checks of the collections.
			if (EntityID == Guid.Empty)
				errors.Add(new ValidationError(ValidationErrorType.IdNotSpecified, this));

			var names = new List<string>(128);
			ValidateCollection(fStructs,	names, errors, skipWarnings);
			ValidateCollection(fArrays,		names, errors, skipWarnings);
			ValidateCollection(fEnums,		names, errors, skipWarnings);
			ValidateCollection(fExceptions,	names, errors, skipWarnings);
			ValidateCollection(fGroups,		names, errors, skipWarnings);
			ValidateCollection(fUses,		names, errors, skipWarnings);
			ValidateCollection(fServices,	names, errors, skipWarnings);
			ValidateCollection(fEventSinks,	names, errors, skipWarnings);
		}

		#region Additional Validation methods
		/// <summary>
		/// Each entity validates itself first, then its lowercased name is checked against all
		/// names seen so far. With a struct "Person" and an enum "person", the struct is added
		/// first and the enum gets NameNotUnique, so collection order decides which entity is
		/// flagged.
		/// </summary>
		private static void ValidateCollection(EntityCollection entities, IList<string> names, IList<ValidationError> errors, bool skipWarnings)
		{
            if (entities != null)
                foreach (RodlEntity entity in entities)
                {
                    entity.Validate(errors, skipWarnings);
                    if (names.Contains(entity.Name.ToLower()))
                        errors.Add(new ValidationError(ValidationErrorType.NameNotUnique, entity));
                    else
                        names.Add(entity.Name.ToLower());
                }
		}
        #endregion
        #endregion

        #region Renaming Logic
        /// <summary>
        /// An entity whose own name matches, ignoring case, is renamed, and every entity in the
        /// collection is also asked to replace references to the old name, including the one just
        /// renamed.
        /// </summary>
        void RenameType(string currentTypeName, string newTypeName, EntityCollection entities)
		{
            if (entities != null)
                foreach (RodlEntity entity in entities)
                {
                    if (string.Equals(entity.Name, currentTypeName, StringComparison.OrdinalIgnoreCase))
                        entity.Name = newTypeName;

                    entity.ReplaceTypeReference(currentTypeName, newTypeName);
                }
		}

		/// <summary>
		/// Groups and Uses are not passed through, so their names and references stay unchanged.
		/// </summary>
		public void RenameType(string currentTypeName, string newTypeName)
		{
            RenameType(currentTypeName, newTypeName, Structs);
            RenameType(currentTypeName, newTypeName, Arrays);
            RenameType(currentTypeName, newTypeName, Enums);
            RenameType(currentTypeName, newTypeName, Exceptions);
            RenameType(currentTypeName, newTypeName, Services);
            RenameType(currentTypeName, newTypeName, EventSinks);
		}
        #endregion

        #region JSON

        #region Load

        public void LoadFromJsonString(string source)
        {
            LoadFromJsonString(source, null);
        }

        /// <summary>
        /// Setting the format first means a later save writes JSON even if the parse below throws.
        /// </summary>
        void LoadFromJsonString(string source, RodlUse use)
        {
            fFormat = RodlFormat.Json;

            // The node is disposed in the finally block only when JsonObject implements
            // IDisposable; the check is done at run time through the object cast.
            var node = new JsonObject();
            try
            {
                var tokens = new JsonTokenizer(source);
                node.Deserialize(tokens);
                LoadFromJson(node, use);
            }
            finally
            {
                ((object)node as IDisposable)?.Dispose();
            }
        }

        public override void LoadFromJson	(JsonObject node)
        {
            LoadFromJson(node, null);
        }
		/// <summary>
		/// Without a use, the header fields set this library's own name, ID, namespace, flags,
		/// attributes, documentation and includes. With a use, only the use receives the ID,
		/// namespace, code generation flag and includes, and this library's header stays as loaded
		/// before.
		/// </summary>
		void LoadFromJson	(JsonObject node, RodlUse use)
		{
			if (use == null)
			{
				Name =			LoadStringFromJson(node, "Name");

				fNamespace =	LoadStringFromJson(node, "Namespace");
				EntityID =		LoadGuidFromJson(node, "ID");
				DontApplyCodeGen	= LoadBooleanFromJson(node, "SkipCodeGen", false);

				fDataSnap =		LoadBooleanFromJson(node, "DataSnap", def_DataSnap);
				fScopedEnums =	LoadBooleanFromJson(node, "ScopedEnums", def_ScopedEnums);
				
				CustomAttributes.LoadFromJson(LoadObjectFromJson	(node, "CustomAttributes"));

				Documentation =	LoadStringFromJson(node, "Documentation");

				var includesNode = LoadObjectFromJson(node, "Includes");
				if (includesNode != null)
				{
					fIncludes = new RodlInclude();
					fIncludes.LoadFromJson(includesNode);
				}
				else
				{
					// Reset to null so a reload without an Includes section drops includes kept
					// from an earlier load.
					fIncludes = null;
				}
			}
			else
			{
				use.UsedRodlId = LoadGuidFromJson(node, "ID");
				// Once the use is marked to skip code generation it stays marked, whatever the
				// loaded file says.
				use.DontApplyCodeGen = use.DontApplyCodeGen ? true : LoadBooleanFromJson(node, "SkipCodeGen", false);
				use.Namespace = LoadStringFromJson(node, "Namespace");

				var includesNode = LoadObjectFromJson(node, "Includes");
				if (includesNode != null)
				{
					use.Includes = new RodlInclude();
					use.Includes.LoadFromJson(includesNode);
				}
				else
				{
					// Unlike the XML path, a JSON used library without Includes clears the use's
					// includes.
					use.Includes = null;
				}
			}
			
			// The use is handed to every collection, so entities from a used library are loaded
			// into the same collections as this library's own.
			fUses.LoadFromJson(node, "Uses", use);
			fGroups.LoadFromJson(node, "Groups", use);
			fServices.LoadFromJson(node, "Services", use);
			fEventSinks.LoadFromJson(node, "EventSinks", use);
			
			fStructs.LoadFromJson(node, "Structs", use);
			fEnums.LoadFromJson(node, "Enums", use);
			fArrays.LoadFromJson(node, "Arrays", use);
			fExceptions.LoadFromJson(node, "Exceptions", use);
		}

        #endregion

        #region ToJSON/saving

        /// <summary>
        /// The writer is created with true as its second argument and disposed in the finally block
        /// when it implements IDisposable.
        /// </summary>
        public string ToJsonString(bool flattenUsedRODLs=true)
		{
			var sb = new StringBuilder(128);
			var writer = new JsonWriter(sb, true);
			try
			{
				var node = new JsonObject();
				SaveToJson(node, flattenUsedRODLs);
				node.Serialize(writer);
				return sb.ToString();
			}
			finally
			{
				((object)writer as IDisposable)?.Dispose();
			}
		}
		public void SaveToJsonFile(string fileName, bool flattenUsedRODLs)
		{
			this.File_WriteAllText(fileName, ToJsonString(flattenUsedRODLs));
		}

        /// <summary>
        /// The writer is flushed but not disposed, so the caller's stream stays open after the
        /// call.
        /// </summary>
        public void SaveToJsonStream(Stream stream, bool flattenUsedRODLs)
        {
            var writer = new StreamWriter(stream);
            writer.Write(ToJsonString(flattenUsedRODLs));
            writer.Flush();

        }

		/// <summary>
		/// Empty collections are left out entirely rather than written as empty arrays.
		/// </summary>
		void SaveEntityCollectionToJson(JsonObject node, string name, EntityCollection Coll, bool flattenUsedRODLs)
		{
			if (Coll.Count > 0)
				Coll.SaveToJson(node, name, flattenUsedRODLs);
		}

        /// <summary>
        /// The flags are written only when true; since the loader defaults each missing one to
        /// false, a save and reload gives the same values.
        /// </summary>
        public override void SaveToJson(JsonObject node, bool flattenUsedRODLs)
		{
			SaveStringToJson	(node, "Name",				Name);

			SaveStringToJson	(node, "Namespace",			fNamespace);
			SaveGuidToJson		(node, "ID",				EntityID);
			if (this.DontApplyCodeGen)
				SaveBooleanToJson	(node, "SkipCodeGen",	DontApplyCodeGen);
			if (fDataSnap)
				SaveBooleanToJson	(node, "DataSnap",			fDataSnap);
			if (fScopedEnums)
				SaveBooleanToJson	(node, "ScopedEnums",		fScopedEnums);
			SaveStringToJson	(node, "Version",			CONST_RODL_VERSION_JSON);

			// Documentation is written only when it is non-empty, and the loader reads it back
			// from the same key.
			if (!string.IsNullOrEmpty(Documentation))
				SaveStringToJson(node, "Documentation", Documentation);

			if (HasCustomAttributes)
				CustomAttributes.SaveToJson(node, "CustomAttributes");

			if (fIncludes != null)
			{
				var includes = new JsonObject();
				fIncludes.SaveToJson(includes, flattenUsedRODLs);
				SaveObjectToJson(node, "Includes", includes);
			}

			SaveEntityCollectionToJson(node, "Groups", fGroups, flattenUsedRODLs);
			SaveEntityCollectionToJson(node, "Services", fServices, flattenUsedRODLs);
			SaveEntityCollectionToJson(node, "EventSinks", fEventSinks, flattenUsedRODLs);
			SaveEntityCollectionToJson(node, "Structs", fStructs, flattenUsedRODLs);
			SaveEntityCollectionToJson(node, "Enums", fEnums, flattenUsedRODLs);
			SaveEntityCollectionToJson(node, "Arrays", fArrays, flattenUsedRODLs);
			SaveEntityCollectionToJson(node, "Uses", fUses, flattenUsedRODLs);
			SaveEntityCollectionToJson(node, "Exceptions", fExceptions, flattenUsedRODLs);
		}
        #endregion

        #endregion

		#region XML
		
		#region Load
		public void LoadFromXmlString(string xml)
		{
			LoadFromXmlString(xml, null);
		}
			
		/// <summary>
		/// Setting the format first means a later save writes XML even if the parse below throws.
		/// </summary>
		void LoadFromXmlString(string xml, RodlUse use)
		{
			fFormat = RodlFormat.Xml;

			var doc = new XmlDocument();
			doc.LoadXml(xml);
			LoadFromXmlNode(doc.DocumentElement, use);
		}

        public override void LoadFromXmlNode(XmlNode node)
        {
            LoadFromXmlNode(node, null);
        }
        
		/// <summary>
		/// Without a use, the base class reads the common entity data and this method reads
		/// namespace, flags and includes. With a use, the values go onto the use instead and this
		/// library's header is left alone.
		/// </summary>
		void LoadFromXmlNode(XmlNode node, RodlUse use)
		{
            if (use == null)
            {
                base.LoadFromXmlNode(node);
                // The current namespace is passed as the fallback, so a node without one keeps the
                // previous value.
                fNamespace = LoadStringFromXmlNode(node, "Namespace", fNamespace);

                fDataSnap = LoadBooleanFromXmlNode(node, "DataSnap", def_DataSnap);
                fScopedEnums = LoadBooleanFromXmlNode(node, "ScopedEnums", def_ScopedEnums);

                if (node["Includes"] != null)
                {
                    fIncludes = new RodlInclude();
                    fIncludes.LoadFromXmlNode(node["Includes"]);
                }
                else
                    fIncludes = null;
            }
            else
            {
                // The used library's ID is read from UID, falling back to the value the use
                // already had.
                use.UsedRodlId = LoadGuidFromXmlNode(node, "UID", use.UsedRodlId);
                // Both SkipCodeGen and DontCodeGen are accepted; once either is true the flag
                // stays true.
                use.DontApplyCodeGen = use.DontApplyCodeGen ? true : LoadBooleanFromXmlNode(node, "SkipCodeGen", false);
                use.DontApplyCodeGen = use.DontApplyCodeGen ? true : LoadBooleanFromXmlNode(node, "DontCodeGen", false);
                use.Namespace = LoadStringFromXmlNode(node, "Namespace", use.Namespace);

                // Unlike the main-library branch and the JSON path, a missing Includes element
                // leaves the use's earlier includes unchanged.
                if (node["Includes"] != null)
                {
                    use.Includes = new RodlInclude();
                    use.Includes.LoadFromXmlNode(node["Includes"]);
                }
            }

			// A section missing from the XML gives a null node here, which is passed to the
			// collection as is.
			fGroups.LoadFromXmlNode(node["Groups"], use);
			fUses.LoadFromXmlNode(node["Uses"], use);
			fServices.LoadFromXmlNode(node["Services"], use);
			fEventSinks.LoadFromXmlNode(node["EventSinks"], use);

			fStructs.LoadFromXmlNode(node["Structs"], use);
			fEnums.LoadFromXmlNode(node["Enums"], use);
			fArrays.LoadFromXmlNode(node["Arrays"], use);
			fExceptions.LoadFromXmlNode(node["Exceptions"], use);
		}
        #endregion

        #region ToXml/saving
        /// <summary>
        /// Always flattens used libraries, whatever flattening a caller would pass to the save
        /// methods.
        /// </summary>
        public string ToXmlString()
		{
			var xml = new XmlDocument();
            SaveToXml(xml, true);
            using (var stringWriter = new StringWriter())
            using (XmlWriter xmlTextWriter = XmlWriter.Create(stringWriter))
            {
                xml.WriteTo(xmlTextWriter);
                xmlTextWriter.Flush();
                return stringWriter.GetStringBuilder().ToString();
            }
		}

		public void SaveToXmlFile(string fileName, bool flattenUsedRODLs)
		{
			var xml = new XmlDocument();
			SaveToXml(xml, flattenUsedRODLs);
			xml.Save(fileName);
		}

        public void SaveToXmlStream(Stream stream, bool flattenUsedRODLs)
        {
            var xml = new XmlDocument();
            SaveToXml(xml, flattenUsedRODLs);
            xml.Save(stream);
        }

		/// <summary>
		/// Reuses an existing root element or creates a Library root, then inserts a version 1.0
		/// declaration before it if the first child is not already a declaration.
		/// </summary>
		public void SaveToXml(XmlDocument xml, bool flattenUsedRODLs)
		{
			var element = xml.DocumentElement;
			if (element == null)
			{
				element = xml.CreateElement("Library");
				xml.AppendChild(element);
			}
            
			// After the root is added the document has at least one child, so indexing the first
			// child is in range.
			if (!(xml.ChildNodes[0] is XmlDeclaration))
			{
				XmlDeclaration declaration = xml.CreateXmlDeclaration("1.0", null, null);
				xml.InsertBefore(declaration, element);
			}

            SaveToXmlNode(xml.DocumentElement, flattenUsedRODLs);
		}

		/// <summary>
		/// The base class writes the shared entity data first, and the library's version, namespace
		/// and flags are then added to the same node.
		/// </summary>
		public override void SaveToXmlNode(XmlNode node, bool flattenUsedRODLs)
		{
			base.SaveToXmlNode(node, flattenUsedRODLs);

            SaveStringToXmlNode(node, "Version", CONST_RODL_VERSION_XML, false);
			SaveStringToXmlNode	(node, "Namespace",			fNamespace, true);
			SaveBooleanToXmlNode(node, "DataSnap",			fDataSnap, true);
			SaveBooleanToXmlNode(node, "ScopedEnums",		fScopedEnums, true);

			// Includes are written only when present, while every collection always gets its
			// element, even when empty.
			if (fIncludes != null)
				fIncludes.SaveToXmlNode(GetOrAddElement(node, "Includes"), flattenUsedRODLs);

			// GetOrAddElement is used for each section, so saving into a node that already has
			// these elements writes into them.
			fGroups.SaveToXmlNode(GetOrAddElement(node, "Groups"), flattenUsedRODLs);
			fServices.SaveToXmlNode(GetOrAddElement(node, "Services"), flattenUsedRODLs);
			fEventSinks.SaveToXmlNode(GetOrAddElement(node, "EventSinks"), flattenUsedRODLs);

			fStructs.SaveToXmlNode(GetOrAddElement(node, "Structs"), flattenUsedRODLs);
			fEnums.SaveToXmlNode(GetOrAddElement(node, "Enums"), flattenUsedRODLs);
			fArrays.SaveToXmlNode(GetOrAddElement(node, "Arrays"), flattenUsedRODLs);
			
			fUses.SaveToXmlNode(GetOrAddElement(node, "Uses"), flattenUsedRODLs);
			fExceptions.SaveToXmlNode(GetOrAddElement(node, "Exceptions"), flattenUsedRODLs);
		}
        #endregion

        #endregion
	}
}
