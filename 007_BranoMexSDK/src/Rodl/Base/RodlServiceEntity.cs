/*
 * A service whose children are interfaces loaded from "Interface" elements, with the first
 * interface treated as the default. Validation also flags interfaces that have no operations, a
 * service ancestry that loops, and default-interface operations whose names also appear in the
 * ancestor service's default interface chain.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace BranoMex.SDK.Rodl
{
	public abstract class RodlServiceEntity : RodlComplexEntity
	{
		protected RodlServiceEntity()
			: base("Interface", typeof(RodlInterface))
		{
		}

		#region properties

		/// <summary>
		/// Item 0. When there are no interfaces, the ArrayList indexer throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public RodlInterface DefaultInterface
		{
			get {return this[0];}
		}

		public RodlInterface this[int index]
		{
			get
			{
				return (RodlInterface) Items[index];
			}

			set
			{
				Items[index] = value;
			}
		}


		#endregion properties

		public override void Validate(IList<ValidationError> errors, bool skipWarnings)
		{
			base.Validate(errors, skipWarnings);

			for (int index = 0; index < Count; index++)
			{
				RodlComplexEntity intf = Items[index] as RodlComplexEntity;

				// An interface with no operations is flagged only when it has no ancestor of its
				// own.
				if (intf != null && intf.Count == 0 && string.IsNullOrEmpty(intf.AncestorName))
				{
					errors.Add(new ValidationError(ValidationErrorType.OperationsListIsEmpty, intf));
				}
			}


			if (string.IsNullOrEmpty(AncestorName))
				return;

			RodlServiceEntity ancestor = AncestorEntity as RodlServiceEntity;

			if (ancestor == null)
			{
				return;
			}

			// If the ancestor leads back to this service, a cycle error is recorded and the name
			// checks are skipped.
			if (ancestor.IsDerivedFrom(this))
			{
				errors.Add(new ValidationError(ValidationErrorType.RodlEntityCircularReference, this));
				return;
			}
			try
			{
				// Only this default interface's own operations are compared against the parent
				// default interface together with its ancestors.
				IList<string> myAncestorItems     = DefaultInterface.GetItemList(false);
				IList<string> parentAncestorItems = ancestor.DefaultInterface.GetItemList(true);

				foreach (string entityName in myAncestorItems)
				{
					if (parentAncestorItems.Contains(entityName))
					{
						errors.Add(new ValidationError(ValidationErrorType.ElementNameExistsInAncestor,
						                               DefaultInterface.Items.FindEntity(entityName)));
					}
				}
			}
			catch (RodlCircularReferenceException)
			{
				// GetItemList found a repeated name while walking an interface ancestor chain.
				errors.Add(new ValidationError(ValidationErrorType.RodlEntityCircularReference, this));
			}
		}
	}
}
