/*
 * An entity that carries a data type name, read from and written to the "DataType" XML attribute.
 * Validation requires the type to be given, known to the owning library when there is one, and not
 * equal to the owner's own name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace BranoMex.SDK.Rodl.Base
{
	public abstract class RodlTypedEntity : RodlEntity
	{
		private string fDataType;

		#region properties

		public string DataType
		{
			get {return fDataType;}
			set {fDataType = value;}
		}

		#endregion properties

		protected internal override void LoadFromNode(XmlNode node)
		{
			base.LoadFromNode(node);
			// The element must have a DataType attribute; otherwise reading Value fails.
			fDataType = FixLegacyTypes(node.Attributes["DataType"].Value);
		}

		protected internal override void SaveToNode(XmlNode node, bool flattenUsedRODLs)
		{
			base.SaveToNode(node, flattenUsedRODLs);
			((XmlElement) node).SetAttribute("DataType", fDataType);
		}

		public override void Validate(IList<ValidationError> errors, bool skipWarnings)
		{
			base.Validate(errors, skipWarnings);

			if (string.IsNullOrEmpty(DataType))
			{
				errors.Add(new ValidationError(ValidationErrorType.DataTypeNotSpecified, this));
			}
			else
			{
				RodlLibrary library = OwnerLibrary;

				// Without an owning library, the type's validity is not checked.
				if (library != null && !library.IsValidType(DataType))
				{
					errors.Add(new ValidationError(ValidationErrorType.DataTypeNotValid, this));
				}
			}

			// Outside operations, a type whose name matches the owner's name, compared
			// case-insensitively, is flagged as a struct nested in itself.
			if (!(Owner is RodlOperation))
			{
				RodlEntity owner = Owner;

				if (owner != null && 
				    string.Compare(DataType, owner.Name, StringComparison.OrdinalIgnoreCase) == 0)
				{
					errors.Add(new ValidationError(ValidationErrorType.RodlStructIsNested, this));
				}
			}
		}
	}
}
