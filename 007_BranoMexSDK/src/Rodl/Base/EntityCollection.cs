/*
 * An ArrayList of RODL entities that loads and saves them as XML children sharing one element
 * name, and raises IBindingList change notifications. Add, RemoveAt, the range methods, Insert and
 * the indexer keep a PropertyChanged subscription on every item that implements
 * INotifyPropertyChanged, so an edit to an item is reported as ItemChanged at its index. Loading
 * creates instances of the configured entity type, gives them their owner and origin, and appends
 * them. Saving can leave out entities that came from a used RODL. Sorting, searching, indexes and
 * AddNew throw NotSupportedException.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms.Design;
using System.Drawing.Design;
using System.Xml;

namespace BranoMex.SDK.Rodl.Base
{
	public class EntityCollection : ArrayList, IBindingList
	{
		/// <summary>
		/// Concrete type created for each matching XML element. Activator.CreateInstance requires
		/// it to have a public parameterless constructor.
		/// </summary>
		private readonly Type fEntityType;
		/// <summary>
		/// Element name for a single entity. It selects children when loading and names the created
		/// elements when saving.
		/// </summary>
		private readonly string fEntityNodeName;
		/// <summary>
		/// Handed to each loaded entity as its Owner.
		/// </summary>
		private RodlEntity fOwner;


		/// <summary>
		/// Starts with zero capacity, and LoadFromNode grows it.
		/// </summary>
		public EntityCollection(RodlEntity owner, string nodeName, Type entityType)
		 : base(0)
		{
			fEntityType     = entityType;
			fEntityNodeName = nodeName;
			fOwner          = owner;
		}


		#region properties

		public RodlEntity Owner
		{
			get {return fOwner;}

			set {fOwner = value;}
		}

		#endregion properties


		#region add/remove utilities

		/// <summary>
		/// Goes through the overridden Add, so listeners are notified and the item's
		/// PropertyChanged is subscribed.
		/// </summary>
		public void AddEntity(RodlEntity entity)
		{
			Add(entity);
		}

		public void RemoveEntity(RodlEntity entity)
		{
			Remove(entity);
		}

		public void RemoveEntity(int index)
		{
			RemoveAt(index);
		}

		/// <summary>
		/// Linear scan that returns the first entity whose name matches case-insensitively, or null
		/// if none does. Every item must be a RodlEntity, or the foreach cast throws.
		/// </summary>
		public RodlEntity FindEntity(string name)
		{
			foreach (RodlEntity entity in this)
			{
				if (string.Equals(entity.Name, name, StringComparison.OrdinalIgnoreCase))
				{
					return entity;
				}
			}

			return null;
		}

		#endregion add/remove utilities

		/// <summary>
		/// A null node loads nothing and raises no error. Loaded entities are appended after any
		/// items already present.
		/// </summary>
		protected internal void LoadFromNode(XmlNode node, RodlUse usedRodl)
		{
			if (node == null)
			{
				return;
			}

			// Reserves room for all children in one step, counting non-matching nodes as well.
			Capacity += node.ChildNodes.Count;

			foreach (XmlNode entityNode in node.ChildNodes)
			{
				if (entityNode.LocalName == fEntityNodeName)
				{
					RodlEntity entity = (RodlEntity) Activator.CreateInstance(fEntityType);
					// Owner and origin are set before the entity reads its own element. A null
					// usedRodl marks the entity as defined locally.
					entity.FromUsedRodl = usedRodl;
					entity.Owner        = Owner;
					entity.LoadFromNode(entityNode);
					AddEntity(entity);
				}
			}
		}

		/// <summary>
		/// Unless flattenUsedRODLs is set, entities that came from a used RODL are skipped. Each
		/// saved entity writes its content into a new element that is already attached to node.
		/// </summary>
		protected internal void SaveToNode(XmlNode node, bool flattenUsedRODLs)
		{
			foreach (RodlEntity entity in this)
			{
				if (flattenUsedRODLs || !entity.IsFromUsedRodl)
				{
					XmlElement parentNode = node.OwnerDocument.CreateElement(fEntityNodeName);
					node.AppendChild(parentNode);
					entity.SaveToNode(parentNode, flattenUsedRODLs);
				}
			}
		}

		#region Event Handlers

		/// <summary>
		/// Raises ItemChanged at the sender's current index, and stays silent if the sender is no
		/// longer in the list (index -1).
		/// </summary>
		protected void IntPropertyNotifyChanged(object sender, PropertyChangedEventArgs args)
		{
			if (fListChanged != null)
			{
				int index = IndexOf(sender);
				if (index != -1)
				{
					fListChanged(this, new ListChangedEventArgs(ListChangedType.ItemChanged, index));
				}
			}
		}

		#endregion Event Handlers

		#region IBindingList Members

		void IBindingList.AddIndex(PropertyDescriptor property)
		{
			throw new NotSupportedException();
		}

		object IBindingList.AddNew()
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// AllowNew is false, which matches AddNew throwing.
		/// </summary>
		bool IBindingList.AllowEdit
		{
			get {return true;}
		}

		bool IBindingList.AllowNew
		{
			get {return false;}
		}

		bool IBindingList.AllowRemove
		{
			get {return true;}
		}

		void IBindingList.ApplySort(PropertyDescriptor property, ListSortDirection direction)
		{
			throw new NotSupportedException();
		}

		int IBindingList.Find(PropertyDescriptor property, object key)
		{
			throw new NotSupportedException();
		}

		bool IBindingList.IsSorted
		{
			get {return false;}
		}

		private event ListChangedEventHandler fListChanged;

		/// <summary>
		/// Subscriptions are added and removed under a lock on the collection itself.
		/// </summary>
		public event ListChangedEventHandler ListChanged
		{
			add
			{
				lock (this)
				{
					fListChanged += value;
				}
			}

			remove
			{
				lock (this)
				{
					fListChanged -= value;
				}
			}
		}

		public void DoListChanged(ListChangedEventArgs e)
		{
			if (fListChanged != null)
			{
				fListChanged(this, e);
			}
		}

		/// <summary>
		/// ItemAdded is raised before the item's PropertyChanged is subscribed.
		/// </summary>
		public override int Add(object value)
		{
			int res = base.Add(value);

			if (fListChanged != null)
				DoListChanged(new ListChangedEventArgs(ListChangedType.ItemAdded, res));

			INotifyPropertyChanged npc = value as INotifyPropertyChanged;
			if (npc != null)
				npc.PropertyChanged += IntPropertyNotifyChanged;

			return res;
		}

		/// <summary>
		/// ItemDeleted is raised while the item still sits at that index. The handler is then
		/// detached and the item removed.
		/// </summary>
		public override void RemoveAt(int index)
		{
			if (fListChanged != null)
				DoListChanged(new ListChangedEventArgs(ListChangedType.ItemDeleted, index));

			INotifyPropertyChanged npc = this[index] as INotifyPropertyChanged;
			if (npc != null)
				npc.PropertyChanged -= IntPropertyNotifyChanged;

			base.RemoveAt(index);
		}

		/// <summary>
		/// When listeners exist, items are removed one at a time from last to first, so each
		/// ItemDeleted index stays correct. For example, index 2 with count 3 removes 4, then 3,
		/// then 2. Without listeners, handlers are detached and the range is removed in one call.
		/// </summary>
		public override void RemoveRange(int index, int count)
		{
			if (fListChanged != null)
			{
				for (int i=index+count-1; i>=index; i--)
					RemoveAt(i);
			}
			else
			{
				for (int i=0; i<count; i++)
				{
					INotifyPropertyChanged npc = this[index+i] as INotifyPropertyChanged;
					if (npc != null)
						npc.PropertyChanged -= IntPropertyNotifyChanged;
				}

				base.RemoveRange(index, count);
			}
		}

		/// <summary>
		/// The item is inserted and subscribed before ItemAdded is raised.
		/// </summary>
		public override void Insert(int index, object value)
		{
			base.Insert(index, value);

			INotifyPropertyChanged npc = value as INotifyPropertyChanged;
			if (npc != null)
				npc.PropertyChanged += new PropertyChangedEventHandler(IntPropertyNotifyChanged);

			if (fListChanged != null)
				DoListChanged(new ListChangedEventArgs(ListChangedType.ItemAdded, index));		}

		/// <summary>
		/// When listeners exist, items are inserted one at a time while the position advances,
		/// which keeps their order and gives each its own ItemAdded. For example, inserting A and B
		/// at 1 puts A at 1 and B at 2.
		/// </summary>
		public override void InsertRange(int index, ICollection collection)
		{
			if (fListChanged != null)
			{
			    foreach (object item in collection)
			    {
			        Insert(index, item);
			        index++;
			    }
			}
			else
			{
				base.InsertRange(index, collection);

				// The inserted items now occupy positions index through index+Count-1.
				for (int i=0; i<collection.Count; i++)
				{
					INotifyPropertyChanged npc = this[index+i] as INotifyPropertyChanged;
					if (npc != null)
						npc.PropertyChanged += new PropertyChangedEventHandler(IntPropertyNotifyChanged);
				}
			}
		}

		public override object this[int index]
		{
			get
			{
				return base[index];
			}
			// A replacement is reported as ItemDeleted and then ItemAdded at the same index, not
			// as ItemChanged. The old item is unsubscribed and the new one subscribed.
			set
			{
				INotifyPropertyChanged npc = base[index] as INotifyPropertyChanged;
				if (npc != null)
					npc.PropertyChanged -= IntPropertyNotifyChanged;

				if (fListChanged != null)
					fListChanged(this, new ListChangedEventArgs(ListChangedType.ItemDeleted, index));

				base[index] = value;

				npc = base[index] as INotifyPropertyChanged;
				if (npc != null)
					npc.PropertyChanged += new PropertyChangedEventHandler(IntPropertyNotifyChanged);

				if (fListChanged != null)
					fListChanged(this, new ListChangedEventArgs(ListChangedType.ItemAdded, index));

			}
		}

		void IBindingList.RemoveIndex(PropertyDescriptor property)
		{
			throw new NotSupportedException();
		}

		void IBindingList.RemoveSort()
		{
			throw new NotSupportedException();
		}

		ListSortDirection IBindingList.SortDirection
		{
			get {return ListSortDirection.Ascending;}
		}

		PropertyDescriptor IBindingList.SortProperty
		{
			get {return null;}
		}

		bool IBindingList.SupportsChangeNotification
		{
			get {return true;}
		}

		bool IBindingList.SupportsSearching
		{
			get {return false;}
		}

		bool IBindingList.SupportsSorting
		{
			get {return false;}
		}
		#endregion IBindingList Members
	}
}
