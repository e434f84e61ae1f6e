/*
 * A RODL entity with an ancestor that owns a child collection, stored under an element named after
 * the item node name plus "s". It walks the ancestor chain to test derivation and to gather item
 * names, and both walks stop when they meet a name they have already seen. Validation flags
 * duplicate child names and then validates each child.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace BranoMex.SDK.Rodl.Base
{
	public abstract class RodlComplexEntity : RodlEntityWithAncestor, IEnumerable
	{
		private readonly string fItemsNodeName;
		private EntityCollection fItems;

		protected RodlComplexEntity(string nodeName, Type entityType)
		{
			// For example, "Element" becomes "Elements" and "Interface" becomes "Interfaces".
			fItemsNodeName = nodeName + "s";
			fItems         = new EntityCollection(this, nodeName, entityType);
		}

		protected internal override void LoadFromNode(XmlNode node)
		{
			base.LoadFromNode(node);
			// The indexer returns the first child element with that name, or null, in which case
			// no items are loaded. A null origin marks the children as local.
			fItems.LoadFromNode(node[fItemsNodeName], null);
		}

		protected internal override void SaveToNode(XmlNode node, bool flattenUsedRODLs)
		{
			base.SaveToNode(node, flattenUsedRODLs);
			fItems.SaveToNode(GetOrAddElement(node, fItemsNodeName), flattenUsedRODLs);
		}

		#region properties

		public EntityCollection Items
		{
			get {return fItems;}
		}

		public int Count
		{
			get {return fItems.Count;}
		}

		#endregion properties

		public IEnumerator GetEnumerator()
		{
			return Items.GetEnumerator();
		}

		/// <summary>
		/// Follows AncestorEntity only while each ancestor is a RodlStructEntity, comparing names
		/// case-insensitively. It returns false when the chain ends, leaves struct entities, or
		/// reaches a name it has already seen, which stops a cycle from looping forever.
		/// </summary>
		public bool IsDerivedFrom(RodlComplexEntity baseStruct)
		{
			RodlStructEntity ancestor = AncestorEntity as RodlStructEntity;
			string baseStructName = baseStruct.Name;

			IList<string> ancestorNames = new List<string>(32);
			ancestorNames.Add(baseStructName.ToLower());

			while (ancestor != null)
			{
				if (string.Compare(ancestor.Name, baseStructName, StringComparison.OrdinalIgnoreCase) == 0)
					return true;

				if (ancestorNames.Contains(ancestor.Name.ToLower()))
					return false;

				ancestorNames.Add(ancestor.Name.ToLower());

				ancestor = ancestor.AncestorEntity as RodlStructEntity;
			}

			return false;
		}

		/// <summary>
		/// Returns this entity's item names, followed by each struct ancestor's items in chain
		/// order when includeAncestors is true. A repeated name throws
		/// RodlCircularReferenceException, even with includeAncestors false if the direct ancestor
		/// has this entity's name. For example, with A→B→A, A's items are added, then B's, and the
		/// return to A throws.
		/// </summary>
		public virtual IList<string> GetItemList(bool includeAncestors)
		{
			IList<string> list = new List<string>();
			RodlComplexEntity owner = this;
			HashSet<string> ownerNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			ownerNames.Add(Name);

			while (owner != null)
			{
				foreach (RodlEntity entity in owner.Items)
				{
					list.Add(entity.Name);
				}

				owner = owner.AncestorEntity as RodlStructEntity;

				// A loop back to this entity or among its ancestors is detected.
				if (owner != null && !ownerNames.Add(owner.Name))
				{
					throw new RodlCircularReferenceException(Name);
				}

				if (!includeAncestors)
					break;
			}

			return list;
		}

		/// <summary>
		/// Compares each pair of children and records the error against the earlier item. Names x,
		/// X, x therefore give two errors for index 0 and one for index 1.
		/// </summary>
		public override void Validate(IList<ValidationError> errors, bool skipWarnings)
		{
			base.Validate(errors, skipWarnings);

			int itemCount = Count;

			for (int index = 0; index < itemCount - 1; index++)
			{
				string name1 = ((RodlEntity) Items[index]).Name;

				for (int index2 = index + 1; index2 < itemCount; index2++)
				{
					if (string.Compare(name1, ((RodlEntity) Items[index2]).Name, StringComparison.OrdinalIgnoreCase) == 0)
					{
						errors.Add(new ValidationError(ValidationErrorType.ElementNameNotUnique, (RodlEntity) Items[index]));
					}
				}
			}

			for (int index = 0; index < itemCount; index++)
			{
				((RodlEntity) Items[index]).Validate(errors, skipWarnings);
			}
		}
	}
}
