/*
 * Holds the operations of a service interface and resolves operations across the owning service's
 * ancestors. Both lookups start from Owner, which must be a RodlServiceEntity; otherwise they
 * return an empty list or null. They then follow AncestorEntity through ancestor services and
 * throw RodlCircularReferenceException when an ancestor's name matches the starting service's
 * name.
 */
using System;
using System.Collections.Generic;
using BranoMex.SDK.Json;

namespace BranoMex.SDK.Rodl
{
	public class RodlInterface : RodlComplexEntity
	{
        public RodlInterface()
            : base("Operation", typeof(RodlOperation))
        { }

        /// <summary>
        /// The getter casts the stored item, so an item that is not a RodlOperation throws
        /// InvalidCastException.
        /// </summary>
        public RodlOperation this[int index]
        {
            get { return (RodlOperation)Items[index]; }
            set { Items[index] = value; }
        }

        public override IList<string> GetItemList(bool includeAncestors)
        {
            IList<string> stringList = new List<string>();

            RodlServiceEntity entity = Owner as RodlServiceEntity;
            if (entity == null)
                return stringList;

            string baseServiceName = entity.Name;

            bool AncestorLookup;
            // Names are gathered from the owner's DefaultInterface, not necessarily from this
            // instance. For example, if service B derives from A and includeAncestors is true, the
            // result lists B's operations and then A's.
            RodlInterface intfEntity = entity.DefaultInterface;
            do
            {
                EntityCollection items = intfEntity.Items;
                if (items != null)
                {
                    foreach (RodlEntity item in items)
                        stringList.Add(item.Name);
                }

                entity = entity.AncestorEntity as RodlServiceEntity;
                // The first ancestor is checked even when includeAncestors is false, so a service
                // that names itself as ancestor throws on every call.
                if (entity != null) {
                    // The comparison is ordinal and ignores case, so an ancestor named "myservice"
                    // under "MyService" counts as circular.
                    if (string.Compare(entity.Name, baseServiceName, StringComparison.OrdinalIgnoreCase) == 0) {
                        throw new RodlCircularReferenceException(baseServiceName);
                    }

                    intfEntity = entity.DefaultInterface;
                }

                AncestorLookup = (entity != null) && includeAncestors;
            }
            while (AncestorLookup);

            return stringList;
        }

        /// <summary>
        /// This interface's own Items are searched first. Only on a miss with includeAncestors set
        /// does the loop climb, calling FindOperation on each ancestor's DefaultInterface without
        /// ancestors, so the climbing happens only in this loop.
        /// </summary>
        public RodlOperation FindOperation(string name, bool includeAncestors = false) {
            RodlOperation op = Items.FindEntity(name) as RodlOperation;
            if (op != null)
                return op;

            if (includeAncestors)
            {
                RodlServiceEntity entity = Owner as RodlServiceEntity;
                if (entity == null)
                    return null;

                string baseServiceName = entity.Name;

                while (true)
                {
                    entity = entity.AncestorEntity as RodlServiceEntity;
                    if (entity == null)
                        return null;

                    if (string.Compare(entity.Name, baseServiceName, StringComparison.OrdinalIgnoreCase) == 0) {
                        throw new RodlCircularReferenceException(baseServiceName);
                    }

                    op = entity.DefaultInterface.FindOperation(name);
                    if (op != null)
                        return op;
                }
            }

            return null;
        }

        public override void ReplaceTypeReference(string currentTypeName, string newTypeName)
        {
            EntityCollection items = Items;
            if (items != null)
            {
                // The foreach casts each item to RodlOperation and forwards the rename to it.
                foreach (RodlOperation op in items)
                {
                    op.ReplaceTypeReference(currentTypeName, newTypeName);
                }
            }
        }
	}
}
