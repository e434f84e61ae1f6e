/*
 * Models the entities of a type and service library that can be loaded from and saved to XML or
 * JSON. RodlEntity holds the shared state (ID, name, flags, documentation, custom attributes,
 * group, used-library link, owner) and the read/write helpers. Each subclass calls the base Load,
 * Save or Validate first and then handles its own attributes. The Owner chain lets any entity
 * reach its RodlLibrary to resolve groups, ancestors, types and used libraries, so those lookups
 * need an owner chain that ends in a library. RodlComplexEntity adds an item collection and
 * ancestor walking that detects loops.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Xml;
using BranoMex.SDK.Json;
using System.Collections.Generic;
using BranoMex.SDK.Helpers;

namespace BranoMex.SDK.Rodl
{
	/// <summary>
	/// Thrown by GetItemList when an ancestor chain loops back; the message is the name of the
	/// entity whose list was requested.
	/// </summary>
	public class RodlCircularReferenceException : Exception
	{
		public RodlCircularReferenceException(string message) : base(message) { }
	}

	/// <summary>
	/// Base class for all entities in REM library.
	/// </summary>
	public abstract class RodlEntity
	{
		/// <summary>
		/// Fallbacks for JSON reads when the DontCodeGen or Abstract key is absent or not a boolean
		/// literal.
		/// </summary>
		protected const bool def_DontApplyCodeGen = false;
		protected const bool def_Abstract = false;

		/// <summary>
		/// Starts as a fresh random GUID and is replaced by the UID attribute or JSON ID when one
		/// is loaded.
		/// </summary>
		private Guid fEntityID;
		private string fName;
		private bool fDontApplyCodeGen;
		private string fDocumentation;
		private bool fAbstract;
		private bool fObsolete;
		private string fMessage;
		private AttributeCollection fCustomAttributes;
		private RodlGroup fGroupUnder;
		private RodlUse fFromUsedRodl;
		/// <summary>
		/// UsedRodlId of the library this entity came from; Guid.Empty means the entity belongs to
		/// the owning library itself.
		/// </summary>
		private Guid fFromUsedRodlId;
		/// <summary>
		/// Parent in the entity tree; OwnerLibrary climbs these links.
		/// </summary>
		private RodlEntity fOwner;
		private XmlDocument fPluginData;
		/// <summary>
		/// When false, an empty EntityID is left out of the saved XML instead of being replaced
		/// with a new GUID.
		/// </summary>
		protected bool NeedGuid = true;

		// construction

		protected RodlEntity()
		{
			fEntityID = Guid.NewGuid();
			fFromUsedRodlId = Guid.Empty;
		}

		/// <summary>
		/// LoadFromXmlNode is virtual, so the most derived override runs here, before the bodies of
		/// derived constructors execute.
		/// </summary>
		protected RodlEntity(XmlNode node)
			: this()
		{
			LoadFromXmlNode(node);
		}

		// properties

		public Guid EntityID
		{
			get { return fEntityID; }
			set { fEntityID = value; }
		}

		public string Name
		{
			get { return fName; }
			set
			{
				// Null and empty names are stored unchanged. Any other name is cleaned through
				// ClearIdentifier. LoadFromXmlNode writes fName directly and skips this step.
				if (!String.IsNullOrEmpty(value)) value = StringHelpers.ClearIdentifier(value, false);
				fName = value;
			}
		}

		public bool DontApplyCodeGen
		{
			get { return fDontApplyCodeGen; }
			set { fDontApplyCodeGen = value; }
		}

		public string Documentation
		{
			get { return fDocumentation; }
			set
			{
				// Normalises line endings so that "a\r\nb" is stored as "a\nb".
				if (value != null) value = value.Replace("\r\n", "\n");
				fDocumentation = value;
			}
		}

		public bool Abstract
		{
			get { return fAbstract; }
			set { fAbstract = value; }
		}

		public bool Obsolete
		{
			get { return fObsolete; }
			set { fObsolete = value; }
		}

		public string Message
		{
			get { return fMessage; }
			set { fMessage = value; }
		}

		public AttributeCollection CustomAttributes
		{
			get
			{
				// Created on first read, so HasCustomAttributes can report false without
				// allocating.
				if (fCustomAttributes == null) fCustomAttributes = new AttributeCollection();
				return fCustomAttributes;
			}
		}

		public bool HasCustomAttributes
		{
			get { return fCustomAttributes != null && fCustomAttributes.Count > 0; }
		}

		public RodlGroup GroupUnder
		{
			get { return fGroupUnder; }
			set { fGroupUnder = value; }
		}

		public RodlUse FromUsedRodl
		{
			get
			{
				// A cached object wins. Otherwise the ID is looked up in OwnerLibrary.Uses on each
				// call without caching the result, which needs an owner library.
				if (fFromUsedRodl != null) return fFromUsedRodl;
				if (fFromUsedRodlId != Guid.Empty)
					return (RodlUse)OwnerLibrary.Uses.Where(entity => (entity as RodlUse).UsedRodlId == fFromUsedRodlId).FirstOrDefault();
				return null;
			}
			set
			{
				fFromUsedRodl = value;
				// Keeps the ID in step with the object; assigning null clears both.
				fFromUsedRodlId = value == null ? Guid.Empty : value.UsedRodlId;
			}
		}

		public Guid FromUsedRodlId
		{
			get { return fFromUsedRodlId; }
			// Sets only the ID, so an object assigned earlier through FromUsedRodl is still
			// returned by that getter.
			set { fFromUsedRodlId = value; }
		}

		public bool IsFromUsedRodl
		{
			// Depends only on the ID, not on whether the used library can be resolved.
			get { return fFromUsedRodlId != Guid.Empty; }
		}

		public RodlEntity Owner
		{
			get { return fOwner; }
			set { fOwner = value; }
		}

		public RodlLibrary OwnerLibrary
		{
			get
			{
				RodlEntity entity = this;
				while (entity != null && !(entity is RodlLibrary)) entity = entity.fOwner;
				return entity as RodlLibrary;
			}
		}

		public XmlDocument PluginData
		{
			get
			{
				// Any read creates the document, after which HasPluginData reports true even if it
				// stays empty.
				if (fPluginData == null) fPluginData = new XmlDocument();
				return fPluginData;
			}
		}

		public bool HasPluginData
		{
			get { return fPluginData != null; }
		}

		// methods

		protected string FixLegacyTypes(string name)
		{
			// Case-insensitive, so "String" and "string" both become "AnsiString"; any other name
			// passes through unchanged.
			return name.ToLower() == "string" ? "AnsiString" : name;
		}

		public bool Validate()
		{
			return Validate(true);
		}

		public bool Validate(bool skipWarnings)
		{
			IList<ValidationError> errors = new List<ValidationError>();
			Validate(errors, skipWarnings);
			// Discards the collected errors and reports only whether there were none.
			return errors.Count == 0;
		}

		public void Validate(IList<ValidationError> errors)
		{
			Validate(errors, true);
		}

		/// <summary>
		/// Validates the entity and produces error collection, if needed
		/// </summary>
		public virtual void Validate(IList<ValidationError> errors, bool skipWarnings)
		{
			if (errors == null) throw new ArgumentNullException("errors");

			// An empty name and a name that differs from its cleaned form are reported separately;
			// the second catches raw names read from XML.
			if (String.IsNullOrEmpty(Name)) errors.Add(new ValidationError(ValidationErrorType.NameNotSpecified, this));
			if (Name != StringHelpers.ClearIdentifier(Name, false)) errors.Add(new ValidationError(ValidationErrorType.NameNotValid, this));
		}

		/// <summary>
		/// No-op by default; RodlArray overrides it to rename its element type.
		/// </summary>
		public virtual void ReplaceTypeReference(string currentTypeName, string newTypeName)
		{
		}

		// JSON

		protected void LoadAttributesFromJson(JsonObject node)
		{
			// A missing Documentation key yields an empty string, not null.
			Documentation = LoadStringFromJson(node, "Documentation");
			CustomAttributes.LoadFromJson(LoadObjectFromJson(node, "CustomAttributes"));

			// An ID that matches no group in OwnerLibrary.Groups leaves the current group
			// unchanged.
			Guid groupId = LoadGuidFromJson(node, "Group");
			if (groupId != Guid.Empty)
			{
				RodlGroup group = OwnerLibrary.Groups.Where(entity => entity.EntityID == groupId).FirstOrDefault() as RodlGroup;
				if (group != null) fGroupUnder = group;
			}
		}

		public virtual void LoadFromJson(JsonObject node)
		{
		}

		/// <summary>
		/// Each value is written only when present, mirroring the defaults used on load.
		/// </summary>
		protected void SaveAttributesToJson(JsonObject node)
		{
			SaveStringToJson(node, "Documentation", Documentation);
			if (HasCustomAttributes) CustomAttributes.SaveToJson(node, "CustomAttributes");
			if (fGroupUnder != null) SaveGuidToJson(node, "Group", fGroupUnder.EntityID);
		}

		public virtual void SaveToJson(JsonObject node, bool flattenUsedRODLs)
		{
		}

		internal static string LoadStringFromJson(JsonObject node, string attributeName)
		{
			// Returns String.Empty when the key is missing or its value is not a JSON string, so
			// callers cannot tell missing from empty.
			int index = node.IndexOfTextKey(attributeName);
			if (index != -1)
			{
				JsonBaseObject value = node.GetValue(index);
				if (value.Type == JsonObjectType.String) return (value as JsonString).Value;
			}
			return String.Empty;
		}

		protected void SaveStringToJson(JsonObject node, string attributeName, string value)
		{
			// Null or empty values are omitted, which round-trips with the empty-string default of
			// LoadStringFromJson.
			if (!String.IsNullOrEmpty(value)) node.Add(new JsonString(attributeName), new JsonString(value));
		}

		protected bool LoadBooleanFromJson(JsonObject node, string attributeName, bool defaultValue)
		{
			int index = node.IndexOfTextKey(attributeName);
			if (index != -1)
			{
				JsonBaseObject value = node.GetValue(index);
				// Only the JSON literals true and false count; a string such as "true" falls back
				// to defaultValue.
				if (value.Type == JsonObjectType.True) return true;
				if (value.Type == JsonObjectType.False) return false;
			}
			return defaultValue;
		}

		protected void SaveBooleanToJson(JsonObject node, string attributeName, bool value)
		{
			// Always writes the key; callers guard with an if so that default values are omitted.
			JsonBaseObject jsonValue;
			if (value)
				jsonValue = new JsonTrue();
			else
				jsonValue = new JsonFalse();
			node.Add(new JsonString(attributeName), jsonValue);
		}

		protected JsonObject LoadObjectFromJson(JsonObject node, string attributeName)
		{
			int index = node.IndexOfTextKey(attributeName);
			if (index != -1)
			{
				JsonBaseObject value = node.GetValue(index);
				// Null when the key is absent or holds anything but a JSON object.
				if (value.Type == JsonObjectType.Object) return value as JsonObject;
			}
			return null;
		}

		protected void SaveObjectToJson(JsonObject node, string attributeName, JsonObject value)
		{
			if (node.Count > 0) node.Add(new JsonString(attributeName), value);
		}

		internal static Guid LoadGuidFromJson(JsonObject node, string attributeName)
		{
			int index = node.IndexOfTextKey(attributeName);
			if (index != -1)
			{
				JsonBaseObject value = node.GetValue(index);
				// A malformed GUID string makes the Guid constructor throw FormatException.
				if (value.Type == JsonObjectType.String) return new Guid((value as JsonString).Value);
			}
			return Guid.Empty;
		}

		protected void SaveGuidToJson(JsonObject node, string attributeName, Guid value)
		{
			if (value == Guid.Empty) return;
			// Braced and upper-cased, for example "{1a2b...}" becomes "{1A2B...}"; empty IDs are
			// not written.
			node.Add(new JsonString(attributeName), new JsonString(value.ToString("B").ToUpper()));
		}

		// XML

		protected static XmlElement GetOrAddElement(XmlNode node, string name)
		{
			// Returns the first existing child element with that name, or creates and appends one.
			// It returns null when the node has no OwnerDocument, as with an XmlDocument itself.
			XmlElement element = node[name];
			if (element == null && node.OwnerDocument != null)
			{
				element = node.OwnerDocument.CreateElement(name);
				node.AppendChild(element);
			}
			return element;
		}

		/// <summary>
		/// Loads XML representation of entity.
		/// </summary>
		public virtual void LoadFromXmlNode(XmlNode node)
		{
			// Each attribute defaults to the current value, so a missing UID keeps the random ID
			// from construction.
			if (node.Attributes != null)
			{
				// Assigns the field directly, so the name is kept exactly as written and Validate
				// can flag it.
				fName = LoadStringFromXmlNode(node, "Name", Name);
				fEntityID = LoadGuidFromXmlNode(node, "UID", fEntityID);
				fFromUsedRodlId = LoadGuidFromXmlNode(node, "FromUsedRodlUID", fFromUsedRodlId);
				// Both attribute spellings are accepted on load; on save, libraries write
				// SkipCodeGen and all other entities write DontCodeGen.
				fDontApplyCodeGen = LoadBooleanFromXmlNode(node, "SkipCodeGen", false) || LoadBooleanFromXmlNode(node, "DontCodeGen", false);
				fAbstract = LoadBooleanFromXmlNode(node, "Abstract", false);
				fObsolete = LoadBooleanFromXmlNode(node, "Obsolete", false);
				// Message is read only for obsolete entities, matching the save side.
				if (fObsolete) fMessage = LoadStringFromXmlNode(node, "Message", fMessage);
			}

			// Reads the first child's Value, which is the CDATA section written by SaveToXmlNode.
			if (node["Documentation"] != null && node["Documentation"].FirstChild != null)
				Documentation = node["Documentation"].FirstChild.Value;

			XmlNode childNode = node["CustomAttributes"];
			if (childNode != null) CustomAttributes.LoadFromXmlNode(childNode);

			childNode = node["Group"];
			if (childNode != null)
			{
				// Needs an OwnerLibrary to resolve the ID; an unknown ID is ignored.
				Guid groupId = LoadGuidFromXmlNode(childNode, "Under", Guid.Empty);
				if (groupId != Guid.Empty)
				{
					RodlGroup group = OwnerLibrary.Groups.Where(entity => entity.EntityID == groupId).FirstOrDefault() as RodlGroup;
					if (group != null) fGroupUnder = group;
				}
			}
		}

		/// <summary>
		/// Saves representation of entity to XML node.
		/// </summary>
		public virtual void SaveToXmlNode(XmlNode node, bool flattenUsedRODLs)
		{
			// The attribute helpers cast node to XmlElement and the child creation uses
			// OwnerDocument, so node must be an element inside a document.
			SaveStringToXmlNode(node, "Name", Name, true);
			// With NeedGuid true, an empty ID is saved as a newly generated GUID that is not
			// stored back, so each save writes a different UID.
			SaveGuidToXmlNode(node, "UID", fEntityID, !NeedGuid);
			SaveGuidToXmlNode(node, "FromUsedRodlUID", fFromUsedRodlId, true);
			// Flags are written only when set, and a missing attribute loads as false.
			if (fDontApplyCodeGen) SaveBooleanToXmlNode(node, this is RodlLibrary ? "SkipCodeGen" : "DontCodeGen", fDontApplyCodeGen, false);
			if (fAbstract) SaveBooleanToXmlNode(node, "Abstract", fAbstract, false);
			if (fObsolete)
			{
				SaveBooleanToXmlNode(node, "Obsolete", fObsolete, false);
				if (!String.IsNullOrEmpty(fMessage)) SaveStringToXmlNode(node, "Message", fMessage, true);
			}

			XmlNode childNode;
			if (!String.IsNullOrEmpty(Documentation))
			{
				// Reuses an existing Documentation element. AppendChild on a node already in the
				// tree moves it to the end.
				childNode = node.SelectSingleNode("Documentation");
				if (childNode == null) childNode = node.OwnerDocument.CreateElement("Documentation");
				childNode.AppendChild(node.OwnerDocument.CreateCDataSection(Documentation));
				node.AppendChild(childNode);
			}

			if (HasCustomAttributes)
			{
				// A new CustomAttributes element is created on each save and filled by the
				// collection.
				childNode = node.OwnerDocument.CreateNode(XmlNodeType.Element, "CustomAttributes", null);
				node.AppendChild(childNode);
				CustomAttributes.SaveToXmlNode(childNode);
			}

			if (fGroupUnder != null)
			{
				childNode = node.OwnerDocument.CreateNode(XmlNodeType.Element, "Group", null);
				node.AppendChild(childNode);
				SaveGuidToXmlNode(childNode, "Under", fGroupUnder.EntityID, false);
			}
		}

		protected bool LoadBooleanFromXmlNode(XmlNode node, string attributeName, bool defaultValue)
		{
			XmlAttribute attribute = node.Attributes[attributeName];
			// Only the exact text "1" is true, so "true" or "yes" load as false.
			return attribute == null ? defaultValue : attribute.Value == "1";
		}

		protected void SaveBooleanToXmlNode(XmlNode node, string attributeName, bool value, bool isNillable)
		{
			// A nillable false is left out rather than written as "0".
			if (isNillable && !value) return;
			((XmlElement)node).SetAttribute(attributeName, value ? "1" : "0");
		}

		protected string LoadStringFromXmlNode(XmlNode node, string attributeName, string defaultValue)
		{
			XmlAttribute attribute = node.Attributes[attributeName];
			return attribute == null ? defaultValue : attribute.Value;
		}

		protected void SaveStringToXmlNode(XmlNode node, string attributeName, string value, bool isNillable)
		{
			if (isNillable && String.IsNullOrEmpty(value)) return;
			((XmlElement)node).SetAttribute(attributeName, value);
		}

		internal static Guid LoadGuidFromXmlNode(XmlNode node, string attributeName, Guid defaultValue)
		{
			XmlAttribute attribute = node.Attributes[attributeName];
			// A malformed value makes the Guid constructor throw FormatException.
			return attribute == null ? defaultValue : new Guid(attribute.Value);
		}

		protected void SaveGuidToXmlNode(XmlNode node, string attributeName, Guid value, bool isNillable)
		{
			// A non-nillable empty GUID is replaced by a fresh one, so the attribute is never
			// written empty.
			if (isNillable && value == Guid.Empty) return;
			if (value == Guid.Empty) value = Guid.NewGuid();
			((XmlElement)node).SetAttribute(attributeName, value.ToString("B"));
		}
	}

	/// <summary>
	/// Base class for entities that can have an ancestor.
	/// </summary>
	public abstract class RodlEntityWithAncestor : RodlEntity
	{
		/// <summary>
		/// The ancestor is stored by name and resolved only when AncestorEntity is read.
		/// </summary>
		private string fAncestorName;

		// construction

		protected RodlEntityWithAncestor()
		{
		}

		protected RodlEntityWithAncestor(XmlNode node)
			: base(node)
		{
		}

		// properties

		public string AncestorName
		{
			get { return fAncestorName; }
			set { fAncestorName = value; }
		}

		public RodlEntity AncestorEntity
		{
			get
			{
				// Resolved through OwnerLibrary.FindEntity on each read. It returns null when no
				// name is set or no library is reachable; the setter keeps only the name.
				if (String.IsNullOrEmpty(fAncestorName)) return null;
				RodlLibrary library = OwnerLibrary;
				return library != null ? library.FindEntity(fAncestorName) : null;
			}
			set { fAncestorName = value == null ? null : value.Name; }
		}

		// XML

		public override void LoadFromXmlNode(XmlNode node)
		{
			base.LoadFromXmlNode(node);

			// A missing Ancestor attribute gives an empty string, not null.
			fAncestorName = LoadStringFromXmlNode(node, "Ancestor", "");
		}

		public override void SaveToXmlNode(XmlNode node, bool flattenUsedRODLs)
		{
			base.SaveToXmlNode(node, flattenUsedRODLs);

			SaveStringToXmlNode(node, "Ancestor", fAncestorName, true);
		}
	}

	/// <summary>
	/// Base class for entities that contain a list of items.
	/// </summary>
	public abstract class RodlComplexEntity : RodlEntityWithAncestor, IEnumerable
	{
		/// <summary>
		/// Plural element name, for example "EnumValue" becomes "EnumValues".
		/// </summary>
		private readonly string fItemsNodeName;
		private readonly EntityCollection fItems;

		// construction

		protected RodlComplexEntity(string nodeName, Type entityType)
		{
			fItemsNodeName = nodeName + "s";
			// The collection receives this entity, the singular node name and the item type it
			// holds.
			fItems = new EntityCollection(this, nodeName, entityType);
		}

		// properties

		public EntityCollection Items
		{
			get { return fItems; }
		}

		public int Count
		{
			get { return fItems.Count; }
		}

		// methods

		public IEnumerator GetEnumerator()
		{
			return Items.GetEnumerator();
		}

		/// <summary>
		/// Walks the ancestor chain by name, comparing case-insensitively. It follows only
		/// RodlStructEntity ancestors and returns false on a loop instead of throwing. For example,
		/// if A derives from B and B from C, then A.IsDerivedFrom(C) checks B, records "b", then
		/// matches C.
		/// </summary>
		public bool IsDerivedFrom(RodlComplexEntity baseStruct)
		{
			RodlStructEntity ancestor = AncestorEntity as RodlStructEntity;
			string baseName = baseStruct.Name;
			IList<string> visitedNames = new List<string>(32);
			visitedNames.Add(baseName.ToLower());

			while (ancestor != null)
			{
				if (String.Compare(ancestor.Name, baseName, StringComparison.OrdinalIgnoreCase) == 0) return true;
				if (visitedNames.Contains(ancestor.Name.ToLower())) return false;
				visitedNames.Add(ancestor.Name.ToLower());
				ancestor = ancestor.AncestorEntity as RodlStructEntity;
			}

			return false;
		}

		/// <summary>
		/// Collects this entity's item names and then each ancestor's, so if Child(x) derives from
		/// Parent(y, z) the result is ["x", "y", "z"]. The loop check runs even when
		/// includeAncestors is false: an entity whose ancestor is itself throws either way. Only
		/// RodlStructEntity ancestors are followed.
		/// </summary>
		public virtual IList<string> GetItemList(bool includeAncestors)
		{
			IList<string> result = new List<string>();
			RodlComplexEntity current = this;
			IList<string> visitedNames = new List<string>();

			do
			{
				foreach (RodlEntity item in current.Items) result.Add(item.Name);

				visitedNames.Add((current.Name ?? "").ToLower());
				current = current.AncestorEntity as RodlStructEntity;
				// Detects a chain that leads back to this entity or to any ancestor already seen.
				if (current != null && visitedNames.Contains((current.Name ?? "").ToLower()))
					throw new RodlCircularReferenceException(Name);
			}
			while (current != null && includeAncestors);

			return result;
		}

		public override void Validate(IList<ValidationError> errors, bool skipWarnings)
		{
			base.Validate(errors, skipWarnings);

			// Item names must be unique

			IDictionary<string, object> itemNames = new Dictionary<string, object>();
			foreach (RodlEntity item in Items)
			{
				// Comparison uses the invariant upper case, so "Id" and "ID" collide and the later
				// item is reported.
				string itemName = (item.Name ?? "").ToUpper(CultureInfo.InvariantCulture);
				if (itemNames.ContainsKey(itemName))
					errors.Add(new ValidationError(ValidationErrorType.ElementNameNotUnique, item));
				else
					itemNames.Add(itemName, null);
			}

			// Item validation runs after the uniqueness check, so its errors follow the
			// duplicate-name errors.
			foreach (RodlEntity item in Items) item.Validate(errors, skipWarnings);
		}

		// XML

		public override void LoadFromXmlNode(XmlNode node)
		{
			base.LoadFromXmlNode(node);

			// The items element is looked up by its plural name, for example "EnumValues".
			fItems.LoadFromXmlNode(node[fItemsNodeName], null);
		}

		public override void SaveToXmlNode(XmlNode node, bool flattenUsedRODLs)
		{
			base.SaveToXmlNode(node, flattenUsedRODLs);

			// Creates the items element if the node lacks one.
			fItems.SaveToXmlNode(GetOrAddElement(node, fItemsNodeName), flattenUsedRODLs);
		}
	}

	/// <summary>
	/// Class represents an array entity in REM library.
	/// </summary>
	public class RodlArray : RodlEntity
	{
		private string fElementType;

		// construction

		public RodlArray()
		{
		}

		public RodlArray(XmlNode node)
			: base(node)
		{
		}

		// properties

		public string ElementType
		{
			get { return fElementType; }
			set { fElementType = value; }
		}

		// methods

		public override void Validate(IList<ValidationError> errors, bool skipWarnings)
		{
			base.Validate(errors, skipWarnings);

			// The element type is missing or unknown

			if (String.IsNullOrEmpty(fElementType))
			{
				errors.Add(new ValidationError(ValidationErrorType.DataTypeNotSpecified, this));
				return;
			}

			RodlLibrary library = OwnerLibrary;
			// Type checking is skipped when no owner library is reachable.
			if (library != null && !library.IsValidType(fElementType)) errors.Add(new ValidationError(ValidationErrorType.DataTypeNotValid, this));
		}

		public override void ReplaceTypeReference(string currentTypeName, string newTypeName)
		{
			// Case-insensitive, so renaming "MyStruct" also updates an element type stored as
			// "mystruct".
			if (String.Equals(fElementType, currentTypeName, StringComparison.OrdinalIgnoreCase)) fElementType = newTypeName;
		}

		// JSON

		public override void LoadFromJson(JsonObject node)
		{
			// Unlike the XML path, this goes through the Name setter, so the name is cleaned on
			// load.
			Name = LoadStringFromJson(node, "Name");
			EntityID = LoadGuidFromJson(node, "ID");
			FromUsedRodlId = LoadGuidFromJson(node, "FromUsedRodlID");
			DontApplyCodeGen = LoadBooleanFromJson(node, "DontCodeGen", def_DontApplyCodeGen);
			LoadAttributesFromJson(node);
			fElementType = LoadStringFromJson(node, "DataType");
		}

		public override void SaveToJson(JsonObject node, bool flattenUsedRODLs)
		{
			SaveStringToJson(node, "Name", Name);
			if (IsFromUsedRodl) SaveGuidToJson(node, "FromUsedRodlID", FromUsedRodlId);
			if (DontApplyCodeGen) SaveBooleanToJson(node, "DontCodeGen", DontApplyCodeGen);
			SaveAttributesToJson(node);
			SaveStringToJson(node, "DataType", fElementType);
		}

		// XML

		public override void LoadFromXmlNode(XmlNode node)
		{
			base.LoadFromXmlNode(node);

			foreach (XmlNode childNode in node.ChildNodes)
			{
				if (childNode.LocalName == "ElementType")
				{
					// Only the first ElementType child is used, and the legacy "string" type is
					// mapped to "AnsiString".
					fElementType = FixLegacyTypes(LoadStringFromXmlNode(childNode, "DataType", fElementType));
					break;
				}
			}
		}

		public override void SaveToXmlNode(XmlNode node, bool flattenUsedRODLs)
		{
			base.SaveToXmlNode(node, flattenUsedRODLs);

			// Reuses an existing ElementType element or creates one, then writes DataType even
			// when it is empty.
			XmlElement elementTypeNode = GetOrAddElement(node, "ElementType");
			SaveStringToXmlNode(elementTypeNode, "DataType", fElementType, false);
		}
	}

	/// <summary>
	/// Class represents an enum entity in REM library.
	/// </summary>
	public class RodlEnum : RodlComplexEntity
	{
		/// <summary>
		/// Defaults to true and is written out only when it differs from that default.
		/// </summary>
		bool fPrefixEnumValues;
		private const bool def_PrefixEnumValues = true;

		// construction

		public RodlEnum()
			: base("EnumValue", typeof(RodlEnumValue))
		{
			fPrefixEnumValues = true;
		}

		// properties 

		/// <summary>
		/// XML attribute - 'Prefix'.
		/// Default value is true
		/// </summary>
		public bool PrefixEnumValues
		{
			get { return fPrefixEnumValues; }
			set { fPrefixEnumValues = value; }
		}

		/// <summary>
		/// Provides access to enum values by index.
		/// </summary>
		public RodlEnumValue this[int index]
		{
			get { return ((RodlEnumValue)(Items[index])); }
			set { Items[index] = value; }
		}

		// methods

		public override void Validate(IList<ValidationError> errors, bool skipWarnings)
		{
			base.Validate(errors, skipWarnings);

			// The list of enum values is empty

			if (this.Items.Count == 0) errors.Add(new ValidationError(ValidationErrorType.ElementsListIsEmpty, this));
		}

		// JSON

		public override void LoadFromJson(JsonObject node)
		{
			Name = LoadStringFromJson(node, "Name");
			fPrefixEnumValues = LoadBooleanFromJson(node, "Prefix", def_PrefixEnumValues);
			EntityID = LoadGuidFromJson(node, "ID");
			FromUsedRodlId = LoadGuidFromJson(node, "FromUsedRodlID");
			DontApplyCodeGen = LoadBooleanFromJson(node, "DontCodeGen", def_DontApplyCodeGen);
			LoadAttributesFromJson(node);
			Items.LoadFromJson(node, "Values", null);
		}

		public override void SaveToJson(JsonObject node, bool flattenUsedRODLs)
		{
			SaveStringToJson(node, "Name", Name);
			if (fPrefixEnumValues != def_PrefixEnumValues) SaveBooleanToJson(node, "Prefix", fPrefixEnumValues);
			if (IsFromUsedRodl) SaveGuidToJson(node, "FromUsedRodlID", FromUsedRodlId);
			if (DontApplyCodeGen) SaveBooleanToJson(node, this is RodlLibrary ? "SkipCodeGen" : "DontCodeGen", DontApplyCodeGen);
			SaveAttributesToJson(node);
			Items.SaveToJson(node, "Values", flattenUsedRODLs);
		}

		// XML

		/// <summary>
		/// Loads XML representation of entity.
		/// </summary>
		public override void LoadFromXmlNode(XmlNode node)
		{
			base.LoadFromXmlNode(node);

			// A missing Prefix attribute restores the default of true.
			fPrefixEnumValues = LoadBooleanFromXmlNode(node, "Prefix", def_PrefixEnumValues);
		}

		/// <summary>
		/// Saves representation of entity to XML node.
		/// </summary>
		public override void SaveToXmlNode(XmlNode node, bool flattenUsedRODLs)
		{
			base.SaveToXmlNode(node, flattenUsedRODLs);

			if (fPrefixEnumValues != def_PrefixEnumValues) SaveBooleanToXmlNode(node, "Prefix", fPrefixEnumValues, false);
		}
	}

	/// <summary>
	/// Class represents enum value in REM library.
	/// </summary>
	public class RodlEnumValue : RodlEntity
	{
		#region Construction

		/// <summary>
		/// Enum values carry no identity: the ID is empty and, because NeedGuid is false, XML saves
		/// omit UID.
		/// </summary>
		public RodlEnumValue()
		{
			NeedGuid = false;
			EntityID = Guid.Empty;
		}

		#endregion

		#region Json
		/// <summary>
		/// Only the name and the shared attributes are read; enum values have no ID or flags in
		/// JSON.
		/// </summary>
		public override void LoadFromJson(JsonObject node)
		{
			Name = LoadStringFromJson(node, "Name");

			LoadAttributesFromJson(node);
		}

		public override void SaveToJson(JsonObject node, bool flattenUsedRODLs)
		{
			SaveStringToJson(node, "Name", Name);

			SaveAttributesToJson(node);
		}
		#endregion
	}

	/// <summary>
	/// Class represents EventSink entity in REM library.
	/// </summary>
	public class RodlEventSink : RodlServiceEntity
	{
		/// <summary>
		/// The JSON form is flat. The sink's ID is given to a new interface named "Default", which
		/// is added to Items before the operations are read into DefaultInterface.
		/// </summary>
		public override void LoadFromJson(JsonObject node)
		{
			Name = LoadStringFromJson(node, "Name");

			// default interface
			RodlInterface myInterface = new RodlInterface();
			myInterface.Name = "Default";
			myInterface.EntityID = LoadGuidFromJson(node, "ID");
			Items.AddEntity(myInterface);

			AncestorName = LoadStringFromJson(node, "Ancestor");
			Abstract = LoadBooleanFromJson(node, "Abstract", def_Abstract);
			DontApplyCodeGen = LoadBooleanFromJson(node, "DontCodeGen", def_DontApplyCodeGen);
			FromUsedRodlId = LoadGuidFromJson(node, "FromUsedRodlID");
			LoadAttributesFromJson(node);

			DefaultInterface.Items.LoadFromJson(node, "Operations", null);
		}

		public override void SaveToJson(JsonObject node, bool flattenUsedRODLs)
		{
			SaveStringToJson(node, "Name", Name);
			// The ID is taken from the default interface, mirroring how LoadFromJson assigns it.
			SaveGuidToJson(node, "ID", DefaultInterface.EntityID);
			SaveStringToJson(node, "Ancestor", AncestorName);
			if (Abstract) SaveBooleanToJson(node, "Abstract", Abstract);
			if (DontApplyCodeGen) SaveBooleanToJson(node, "DontCodeGen", DontApplyCodeGen);
			if (IsFromUsedRodl) SaveGuidToJson(node, "FromUsedRodlID", FromUsedRodlId);
			SaveAttributesToJson(node);

			// Write default interface's operations
			DefaultInterface.Items.SaveToJson(node, "Operations", flattenUsedRODLs);
		}

		/// <summary>
		/// Validates the entity and produces error collection, if needed
		/// </summary>
		public override void Validate(IList<ValidationError> errors, bool skipWarnings)
		{
			// Base validation runs first. With an ancestor name set, a name that does not resolve
			// also fails the check, because null is not a RodlEventSink.
			base.Validate(errors, skipWarnings);

			// Ancestor is specified, but it is not a EventSink

			if (String.IsNullOrEmpty(AncestorName)) return;
			RodlEntity ancestorEntity = AncestorEntity;
			if (!(ancestorEntity is RodlEventSink)) errors.Add(new ValidationError(ValidationErrorType.AncestorTypeNotValid, this));
		}
	}
}
