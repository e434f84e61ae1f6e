/*
 * A named parameter bundle that can be created empty or from an XML node. Validation adds a check
 * for a missing ID, and JSON load and save carry the name, ID, source RODL ID and attributes. JSON
 * loading sets these members directly and does not call the base class.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using BranoMex.SDK.Json;

namespace BranoMex.SDK.Rodl
{
	/// <summary>
	/// Represents a bundle of parameters.
	/// </summary>
	public class RodlGroup : RodlEntity
	{
        public RodlGroup()
        { }

        public RodlGroup(XmlNode node)
            : base(node)
        {
        }

        public override void Validate(IList<ValidationError> errors, bool skipWarnings)
        {
            base.Validate(errors, skipWarnings);
            // Errors from the base checks are added first. A group whose ID equals Guid.Empty then
            // adds one IdNotSpecified error after them.
            if (this.EntityID == Guid.Empty)
            {
                errors.Add(new ValidationError(ValidationErrorType.IdNotSpecified, this));
            }
        }

        public override void LoadFromJson(JsonObject node)
        {
            Name = LoadStringFromJson(node, "Name");
            EntityID = LoadGuidFromJson(node, "ID");
            FromUsedRodlId = LoadGuidFromJson(node, "FromUsedRodlID");
            LoadAttributesFromJson(node);
        }

        public override void SaveToJson(JsonObject node, bool flattenUsedRODLs)
        {
            SaveStringToJson(node, "Name", Name);
            SaveGuidToJson(node, "ID", EntityID);
            // The FromUsedRodlID key is written only for groups where IsFromUsedRodl holds, so
            // other groups omit it from their JSON; flattenUsedRODLs is not consulted here.
            if (IsFromUsedRodl)
            {
                SaveGuidToJson(node, "FromUsedRodlID", FromUsedRodlId);
            }
            SaveAttributesToJson(node);
        }
    }
}
