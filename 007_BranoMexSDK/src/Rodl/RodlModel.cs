using System;
using System.Collections.Generic;
using System.Xml;
using BranoMex.SDK.Json;

namespace BranoMex.SDK.Rodl
{
	public enum ValidationErrorType
	{
		IdNotSpecified,
		NameNotSpecified,
		NameNotValid,
		NameNotUnique,
		ElementNameNotUnique,
		ElementNameExistsInAncestor,
		DataTypeNotSpecified,
		DataTypeNotValid,
		AncestorTypeNotValid,
		RodlStructIsNested,
		RodlEntityCircularReference,
		ElementsListIsEmpty,
		OperationsListIsEmpty,
		RodlUsedFileDoesNotExist,
		DuplicateTypeDeclaration,
		UninitializedStructMemberOfAbstractServiceParameter,

		/// <summary>
		/// Each alias shares the value of the member it names, so Enum.ToString of such a value may
		/// give either name. New members belong before the aliases: one added after them would take
		/// 13, the value of RodlUsedFileDoesNotExist.
		/// </summary>
		RodlIdNotSpecified = IdNotSpecified,
		EntityNameNotSpecified = NameNotSpecified,
		EntityNameNotValid = NameNotValid,
		EntityNameNotUnique = NameNotUnique,
		ElementNameInSubType = ElementNameExistsInAncestor,
		AncestorNotValid = AncestorTypeNotValid,
		RodlCircularReference = RodlEntityCircularReference,
		RodlElementsIsEmpty = ElementsListIsEmpty,
		RodlOperationsIsEmpty = OperationsListIsEmpty
	}

	/// <summary>Direction of an operation parameter; the other spellings callers use are aliases.</summary>
	public enum ParamFlags
	{
		In,
		Out,
		InOut,
		Result,

		/// <summary>
		/// Aliases share the value of the member they name. In through Result must stay 0 to 3 in
		/// this order, because FlagNames is indexed by that value.
		/// </summary>
		Default = In,
		IsResult = Result,
		ReturnValue = Result,
		pfIn = In,
		pfOut = Out,
		pfInOut = InOut,
		pfResult = Result
	}

	/// <summary>A role a service or operation requires (or, with Not, refuses).</summary>
	public class RodlRole
	{
		public RodlRole(string role, bool not)
		{
			Role = role;
			Not = not;
		}

		public string Role { get; set; }
		public bool Not { get; set; }
	}

	/// <summary>The roles of a service or operation, stored as a "Roles" element or array.</summary>
	public class RodlRoles : List<RodlRole>
	{
		public void Add(string role, bool not)
		{
			Add(new RodlRole(role, not));
		}

		internal void LoadFromXmlNode(XmlNode node)
		{
			Clear();
			XmlNode roles = node["Roles"];
			if (roles == null)
				return;
			foreach (XmlNode role in roles.ChildNodes)
				if (role.LocalName == "Role" && role.Attributes["Name"] != null)
					Add(role.Attributes["Name"].Value, role.Attributes["Not"] != null && role.Attributes["Not"].Value == "1");
		}

		internal void SaveToXmlNode(XmlNode node)
		{
			// With no roles no Roles element is written, which loads back as an empty list.
			if (Count == 0)
				return;
			XmlElement roles = node.OwnerDocument.CreateElement("Roles");
			node.AppendChild(roles);
			foreach (RodlRole role in this)
			{
				XmlElement element = node.OwnerDocument.CreateElement("Role");
				element.SetAttribute("Name", role.Role);
				if (role.Not)
					element.SetAttribute("Not", "1");
				roles.AppendChild(element);
			}
		}

		internal void LoadFromJson(JsonObject node)
		{
			Clear();
			JsonArray roles = node.FindTextItem("Roles") as JsonArray;
			if (roles == null)
				return;
			for (int i = 0; i < roles.Count; i++)
			{
				JsonObject role = roles[i] as JsonObject;
				if (role != null)
					Add(RodlEntity.LoadStringFromJson(role, "Role"), role.FindTextItem("Not") is JsonTrue);
			}
		}

		internal void SaveToJson(JsonObject node)
		{
			if (Count == 0)
				return;
			JsonArray roles = new JsonArray();
			foreach (RodlRole role in this)
			{
				JsonObject item = new JsonObject();
				item.AddTextItem("Role", new JsonString(role.Role));
				if (role.Not)
					item.AddTextItem("Not", new JsonTrue());
				roles.Add(item);
			}
			node.AddTextItem("Roles", roles);
		}
	}

	/// <summary>A service: its default interface holds the operations.</summary>
	public class RodlService : RodlServiceEntity
	{
		private readonly RodlRoles fRoles = new RodlRoles();

		/// <summary>A private service is left out when the RODL is published.</summary>
		public bool Private { get; set; }

		public RodlRoles Roles
		{
			get { return fRoles; }
		}

		public override void LoadFromJson(JsonObject node)
		{
			Name = LoadStringFromJson(node, "Name");

			// JSON has no interface level. The service's ID is the default interface's ID, and its
			// operations sit under "Operations".
			RodlInterface defaultInterface = new RodlInterface();
			defaultInterface.Name = "Default";
			defaultInterface.EntityID = LoadGuidFromJson(node, "ID");
			// Added to Items before the operations are loaded into DefaultInterface below.
			Items.AddEntity(defaultInterface);

			AncestorName = LoadStringFromJson(node, "Ancestor");
			Abstract = LoadBooleanFromJson(node, "Abstract", def_Abstract);
			Private = LoadBooleanFromJson(node, "Private", false);
			DontApplyCodeGen = LoadBooleanFromJson(node, "DontCodeGen", def_DontApplyCodeGen);
			FromUsedRodlId = LoadGuidFromJson(node, "FromUsedRodlID");
			LoadAttributesFromJson(node);
			fRoles.LoadFromJson(node);

			DefaultInterface.Items.LoadFromJson(node, "Operations", null);
		}

		public override void SaveToJson(JsonObject node, bool flattenUsedRODLs)
		{
			SaveStringToJson(node, "Name", Name);
			SaveGuidToJson(node, "ID", DefaultInterface.EntityID);
			SaveStringToJson(node, "Ancestor", AncestorName);
			// Flags are written only when set, so a missing flag loads as its default.
			if (Abstract) SaveBooleanToJson(node, "Abstract", Abstract);
			if (Private) SaveBooleanToJson(node, "Private", Private);
			if (DontApplyCodeGen) SaveBooleanToJson(node, "DontCodeGen", DontApplyCodeGen);
			if (IsFromUsedRodl) SaveGuidToJson(node, "FromUsedRodlID", FromUsedRodlId);
			SaveAttributesToJson(node);
			fRoles.SaveToJson(node);

			DefaultInterface.Items.SaveToJson(node, "Operations", flattenUsedRODLs);
		}

		public override void LoadFromXmlNode(XmlNode node)
		{
			base.LoadFromXmlNode(node);
			Private = LoadBooleanFromXmlNode(node, "Private", false);
			fRoles.LoadFromXmlNode(node);
		}

		public override void SaveToXmlNode(XmlNode node, bool flattenUsedRODLs)
		{
			base.SaveToXmlNode(node, flattenUsedRODLs);
			SaveBooleanToXmlNode(node, "Private", Private, true);
			fRoles.SaveToXmlNode(node);
		}
	}

	/// <summary>An operation of a service interface: its parameters, the result among them.</summary>
	public class RodlOperation : RodlComplexEntity
	{
		private readonly RodlRoles fRoles = new RodlRoles();

		public RodlOperation()
			: base("Parameter", typeof(RodlParameter))
		{
		}

		public RodlRoles Roles
		{
			get { return fRoles; }
		}

		/// <summary>The parameter flagged as Result, or null for an operation without one.</summary>
		public RodlParameter Result
		{
			get
			{
				// Returns the first parameter flagged as Result if several are.
				foreach (RodlParameter parameter in Items)
					if (parameter.ParamFlag == ParamFlags.Result)
						return parameter;
				return null;
			}
		}

		public override void ReplaceTypeReference(string currentTypeName, string newTypeName)
		{
			foreach (RodlEntity parameter in Items)
				parameter.ReplaceTypeReference(currentTypeName, newTypeName);
		}

		public override void LoadFromJson(JsonObject node)
		{
			Name = LoadStringFromJson(node, "Name");
			EntityID = LoadGuidFromJson(node, "ID");
			LoadAttributesFromJson(node);
			fRoles.LoadFromJson(node);
			Items.LoadFromJson(node, "Parameters", null);
			// In JSON the result is kept apart from Parameters. Its flag is set after loading,
			// overriding any Flag it holds, and it ends up last in Items.
			JsonObject result = LoadObjectFromJson(node, "Result");
			if (result != null)
			{
				RodlParameter parameter = new RodlParameter();
				parameter.Owner = this;
				parameter.LoadFromJson(result);
				parameter.ParamFlag = ParamFlags.Result;
				Items.AddEntity(parameter);
			}
		}

		public override void SaveToJson(JsonObject node, bool flattenUsedRODLs)
		{
			SaveStringToJson(node, "Name", Name);
			SaveGuidToJson(node, "ID", EntityID);
			SaveAttributesToJson(node);
			fRoles.SaveToJson(node);
			JsonArray parameters = new JsonArray();
			foreach (RodlParameter parameter in Items)
			{
				JsonObject item = new JsonObject();
				parameter.SaveToJson(item, flattenUsedRODLs);
				// The Result parameter goes to its own "Result" item and the rest go into
				// Parameters.
				if (parameter.ParamFlag == ParamFlags.Result)
					node.AddTextItem("Result", item);
				else
					parameters.Add(item);
			}
			// No Parameters item is written when the result is the only parameter.
			if (parameters.Count > 0)
				node.AddTextItem("Parameters", parameters);
		}

		public override void LoadFromXmlNode(XmlNode node)
		{
			base.LoadFromXmlNode(node);
			fRoles.LoadFromXmlNode(node);
		}

		public override void SaveToXmlNode(XmlNode node, bool flattenUsedRODLs)
		{
			base.SaveToXmlNode(node, flattenUsedRODLs);
			fRoles.SaveToXmlNode(node);
		}
	}

	/// <summary>A parameter of an operation, with its direction.</summary>
	public class RodlParameter : RodlTypedEntity
	{
		public ParamFlags ParamFlag { get; set; }

		private static readonly string[] FlagNames = { "In", "Out", "InOut", "Result" };

		private static ParamFlags ParseFlag(string value)
		{
			ParamFlags result;
			// Case is ignored, and aliases such as "pfOut" parse to the same value. An empty or
			// unknown flag gives In.
			return Enum.TryParse(value, true, out result) ? result : ParamFlags.In;
		}

		public override void LoadFromJson(JsonObject node)
		{
			base.LoadFromJson(node);
			ParamFlag = ParseFlag(LoadStringFromJson(node, "Flag"));
		}

		public override void SaveToJson(JsonObject node, bool flattenUsedRODLs)
		{
			base.SaveToJson(node, flattenUsedRODLs);
			// Saved under the name in FlagNames, whichever alias was used to set it.
			SaveStringToJson(node, "Flag", FlagNames[(int)ParamFlag]);
		}

		public override void LoadFromXmlNode(XmlNode node)
		{
			base.LoadFromXmlNode(node);
			ParamFlag = ParseFlag(LoadStringFromXmlNode(node, "Flag", "In"));
		}

		public override void SaveToXmlNode(XmlNode node, bool flattenUsedRODLs)
		{
			base.SaveToXmlNode(node, flattenUsedRODLs);
			SaveStringToXmlNode(node, "Flag", FlagNames[(int)ParamFlag], false);
		}
	}

	/// <summary>A struct: named, typed elements, with an optional ancestor struct.</summary>
	public class RodlStruct : RodlStructEntity
	{
	}
}
