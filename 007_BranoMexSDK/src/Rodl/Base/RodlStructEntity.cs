/*
 * A struct whose children are fields loaded from "Element" elements. It adds JSON load and save,
 * and validation of its ancestor chain for cycles and for field names repeated from ancestors.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BranoMex.SDK.Json;

namespace BranoMex.SDK.Rodl
{
	public abstract class RodlStructEntity : RodlComplexEntity
	{
		protected RodlStructEntity()
		 : base("Element", typeof(RodlField))
		{
		}

		#region GetItemsMarshalingOrder

		public string[] CalcItemsMarshalingOrder(bool includeAncestors)
		{
			return null;
		}

		#endregion GetItemsMarshalingOrder


		#region properties

		public RodlTypedEntity this[int index]
		{
			get
			{
				return (RodlTypedEntity) Items[index];
			}

			set
			{
				Items[index] = value;
			}
		}


		#endregion properties

		/// <summary>
		/// Abstract and DontCodeGen fall back to their defaults when the keys are absent. Fields
		/// are read from the "Elements" key with a null origin, so they count as local.
		/// </summary>
		public override void LoadFromJson(JsonObject node)
		{
			Name = LoadStringFromJson(node, "Name");
			EntityID = LoadGuidFromJson(node, "ID");
			AncestorName = LoadStringFromJson(node, "Ancestor");
			Abstract = LoadBooleanFromJson(node, "Abstract", def_Abstract);
			DontApplyCodeGen = LoadBooleanFromJson(node, "DontCodeGen", def_DontApplyCodeGen);
			FromUsedRodlId = LoadGuidFromJson(node, "FromUsedRodlID");
			LoadAttributesFromJson(node);
			Items.LoadFromJson(node, "Elements", null);
		}

		/// <summary>
		/// Abstract, DontCodeGen and FromUsedRodlID are written only when true or when the struct
		/// came from a used RODL, so default values are left out of the output.
		/// </summary>
		public override void SaveToJson(JsonObject node, bool flattenUsedRODLs)
		{
			SaveStringToJson(node, "Name", Name);
			SaveGuidToJson(node, "ID", EntityID);
			SaveStringToJson(node, "Ancestor", AncestorName);
			if (Abstract) SaveBooleanToJson(node, "Abstract", Abstract);
			if (DontApplyCodeGen) SaveBooleanToJson(node, "DontCodeGen", DontApplyCodeGen);
			if (IsFromUsedRodl) SaveGuidToJson(node, "FromUsedRodlID", FromUsedRodlId);
			SaveAttributesToJson(node);
			Items.SaveToJson(node, "Elements", flattenUsedRODLs);
		}

		public override void Validate(IList<ValidationError> errors, bool skipWarnings)
		{
			base.Validate(errors, skipWarnings);

			if (string.IsNullOrEmpty(AncestorName))
				return;

			RodlStructEntity ancestor = AncestorEntity as RodlStructEntity;

			if (ancestor == null)
			{
				return;
			}

			// Checks whether walking up the ancestors leads back to this struct's own name.
			if (IsDerivedFrom(this))
			{
				errors.Add(new ValidationError(ValidationErrorType.RodlEntityCircularReference, this));
				return;
			}
			try
			{
				// Own fields are checked against the ancestor's fields plus those of its
				// ancestors. For example, if B derives from A and both declare Id, the error
				// points at B's Id.
				IList<string> myAncestorItems    = GetItemList(false);
				IList<string> parentAncestorItems = ancestor.GetItemList(true);

				foreach (string entityName in myAncestorItems)
				{
					if (parentAncestorItems.Contains(entityName))
					{
						errors.Add(new ValidationError(ValidationErrorType.ElementNameExistsInAncestor, Items.FindEntity(entityName)));
					}
				}
			}
			catch (RodlCircularReferenceException)
			{
				// GetItemList met a repeated name in the ancestor chain.
				errors.Add(new ValidationError(ValidationErrorType.RodlEntityCircularReference, this));
			}
		}
	}
}
