namespace BranoMex.DataAbstract.Linq
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.ComponentModel;
  using System.Reflection;
  using System.Collections;
  using BranoMex.DataAbstract.Schema;

  /// <summary>
  /// Creates an AutoUpdate and Strongly Typed IBindinglist of type T
  /// </summary>
  /// <typeparam name="T">Type that this List will carry</typeparam>
  public class DABindingList<T> : BindingList<T>, IDABindingList, IDAApplyChangesCallback where T : class, new()
  {
    private bool fIgnoreChange = false;
    private int fPreviousChange = -1;
    private PropertyDescriptorCollection fMonoProps;

    private PropertyInfo[] fPrimaryKeyFields;
    private PropertyInfo[] fAllFields;
    private List<PropertyInfo> fIdentityFields;

    private RemoteTable<T> fTable;
    private Dictionary<T, DeltaChange> fModifiedList;
    private bool fIgnoreListChanged = false;
    private int fResetThreshold = 100;
    /// <summary>
    /// Gets or sets the reset threshold.
    /// </summary>
    /// <value>The reset threshold.</value>
    public int ResetThreshold
    {
      get
      {
        return fResetThreshold;
      }
      set
      {
        fResetThreshold = value;
      }
    }

    private void FillPrimaryKeyFieldsList()
    {
      // Computed once per list; an empty array means T has no primary key.
      if (fPrimaryKeyFields != null)
      {
        return;
      }

      List<PropertyInfo> lsPk = new List<PropertyInfo>();
      lsPk.AddRange(typeof(T).GetProperties(BindingFlags.Instance | BindingFlags.Public));
      // Walk backwards so RemoveAt does not shift entries that are still to be checked.
      for (int i = lsPk.Count - 1; i >= 0; i--)
      {
        if (MemberInfoHelpers.GetCustomAttribute<PrimaryKeyAttribute>(lsPk[i], true) == null)
        {
          lsPk.RemoveAt(i);
        }
      }

      fPrimaryKeyFields = lsPk.ToArray();
    }

    private void Child_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      DABindingList<T> tthis = this;

      // we are not raising this events
      if (!tthis.RaiseListChangedEvents)
      {
        return;
      }

      if (e == null || sender == null || string.IsNullOrEmpty(e.PropertyName))
      {
        // Without a property name or sender, only a full Reset can describe the change.
        tthis.ResetBindings();
        return;
      }

      T itm = sender as T;
      // fPreviousChange caches the index of the last changed item. Repeated edits to one item then
      // skip the IndexOf scan.
      if (
        (fPreviousChange >= 0)
        && (fPreviousChange < tthis.Count))
      {
        if (tthis[fPreviousChange] != itm)
        {
          fPreviousChange = -1;
        }
      }
      else
      {
        fPreviousChange = -1;
      }

      if (fPreviousChange == -1)
      {
        fPreviousChange = tthis.IndexOf(itm);
        if (fPreviousChange == -1)
        {
          // The sender is no longer in the list, so drop its handler instead of reporting a
          // change.
          tthis.MonoRemoveNotify(sender);
          return;
        }
      }

      fMonoProps = fMonoProps ?? TypeDescriptor.GetProperties(typeof(T));
      tthis.OnListChanged(new ListChangedEventArgs(ListChangedType.ItemChanged, fPreviousChange, fMonoProps.Find(e.PropertyName, true)));
    }

    void IDAApplyChangesCallback.OnApplyChanges(LinqDataAdapter sender)
    {
      // After the adapter applies changes, tracking restarts, so the next edit of an item queues a
      // fresh change.
      this.fModifiedList.Clear();
    }

    private void FindAutoIncFields()
    {
      fIdentityFields = new List<PropertyInfo>();
      // GetProperties returns an array, which implements ICollection, so this cast does not yield
      // null.
      var fields = typeof(T).GetProperties() as ICollection<PropertyInfo>;
      if (fields != null)
      {
        using (var iterator = fields.GetEnumerator())
        {
          while (iterator.MoveNext())
          {
            var field = iterator.Current;
            var fieldAttribute = MemberInfoHelpers.GetCustomAttribute<DataTypeAttribute>(field, true);

            if (fieldAttribute == null) continue;

            switch (fieldAttribute.DataType)
            {
              case DataType.AutoInc:
              case DataType.LargeAutoInc:
                fIdentityFields.Add(field);
                break;
            }
          }
        }
      }
    }

    protected bool IgnoreChange
    {
      get
      {
        return fIgnoreChange;
      }
      set
      {
        // A Reset is raised only when the value actually changes.
        if (fIgnoreChange == value)
        {
          return;
        }

        fIgnoreChange = value;
        // notify bound controls
        OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, null));
      }
    }

    protected bool Merging
    {
      get
      {
        return fIgnoreListChanged;
      }
      set
      {
        fIgnoreListChanged = value;
      }
    }

    /// <summary>
    /// Eneques the change.
    /// </summary>
    /// <param name="item">The item.</param>
    /// <param name="field">The field.</param>
    /// <param name="change">The change.</param>
    protected void EnqueueChange(T item, string field, ChangeType change)
    {
      if (IgnoreChange)
      {
        return;
      }

      if (fTable.Merging)
      {
        return;
      }

      // Check for existance of the key, if exists
      DeltaChange dChange;
      if (fModifiedList.TryGetValue(item, out dChange))
      {
        // Now, we need to work out what to do
        switch (change)
        {
          case ChangeType.Insert:
            // Presumably, we caught the event when the row was added to the list
            // although it was not, still, inserted into the database, thus
            // it's safe to ignore this event
            return;
          case ChangeType.Update:
            // We just received another property change for the same item which has
            // not yet been posted to the server,
            // however, we do not want to queue another GetChangesRequest, however, we 
            // actually do want to enque another GetChangesRequest if an insert request
            // has been already enqued. This is because the insert request which proceeded
            // the modify request may depend on some data in the record thus,
            // the upadte request needs to be posted freshly to the server
            // after the Insert request has been posted
            // In this case, this is not an issue, because, the record is an update
            if (!string.IsNullOrEmpty(field))
            {
              int propertyCount = fTable.Properties != null ? fTable.Properties.Length : 0;
              for (int idx = 0; idx < propertyCount; idx++)
              {
                if (fTable.Properties[idx].Name == field)
                {
                  // Only the slot of the edited property is refreshed. Positions in NewValues
                  // follow fTable.Properties, and a null or empty field name refreshes nothing.
                  dChange.NewValues[idx] = fTable.Properties[idx].GetValue(item, null);
                  break;
                }
              }

              if (fTable.DataAdapter.InitScriptProvider())
              {
                fTable.DataAdapter.ScriptProvider.BeforePost(dChange as IRowHelper);
              }
            }
            return;
          case ChangeType.Delete:
            // A record is being deleted, we need to check the previous action
            // If we are inserting the record and we suspect that it's a new record,
            // we can just remove the whole thing, because that will, most likely 
            // result in a delete after insert error
            // Records will be removed from the fModifiedList in the RemoveItem() override
            switch (dChange.Type)
            {
              case ChangeType.Delete:
                return;
              // Insert then delete cancel out, so nothing for this item reaches the server.
              case ChangeType.Insert:
                fModifiedList.Remove(item);
                fTable.RemoveChange(dChange);
                return;
              case ChangeType.Update:
                fModifiedList.Remove(item);
                fTable.RemoveChange(dChange);
                fModifiedList.Add(item, fTable.DeleteRow(item));
                // note: it is generally not a good idea to remove deltachange
                // from the the DataAdapter.DeltaList if the change is not the latest one.
                // In our case, however, it IS acceptable to do this, because deltachange
                // may only be an update, without insert which depends on singleton 
                // change entry.
                break;
            }
            break;
        }
      }
      else
      {
        DeltaChange ch = null;
        // No previous change was received for this object
        switch (change)
        {
          case ChangeType.Insert:
            // Set the field rather than the IgnoreChange property, so no Reset event goes out.
            // Changes raised by InsertRow are then ignored here.
            this.fIgnoreChange = true;
            try
            {
              ch = fTable.InsertRow(item);
            }
            finally
            {
              // The change produced by InsertRow is always withdrawn. The Insert that stays queued
              // is the UpdateRow change, retyped on the next lines.
              fTable.RemoveChange(ch);
              this.fIgnoreChange = false;
            }
            ch = fTable.UpdateRow(item);
            ch.Type = ChangeType.Insert;
            break;
          case ChangeType.Update:
            ch = fTable.UpdateRow(item);
            break;
          case ChangeType.Delete:
            ch = fTable.DeleteRow(item);
            break;
        }
        // The else branch guarantees the key is absent, so Add cannot throw here. Items are keyed
        // by T's own Equals and GetHashCode.
        fModifiedList.Add(item, ch);
      }
    }

    /// <summary>
    /// Notifies the action.
    /// </summary>
    /// <param name="item">The item.</param>
    /// <param name="change">The change.</param>
    protected void NotifyAction(T item, ChangeType change)
    {
      var tthis = this;
      tthis.EnqueueChange(item, null, change);
    }

    /// <summary>
    /// Removes the item.
    /// </summary>
    /// <param name="index">The index.</param>
    protected override void RemoveItem(int index)
    {
      var tthis = this;

      T itm = tthis[index];
      // Queue the delete while the item can still be read at this index. The ItemDeleted event
      // raised by base.RemoveItem carries only the old index.
      tthis.NotifyAction(itm, ChangeType.Delete);
      if (MonoCompatibility.UseMonoWorkaround)
      {
        tthis.MonoRemoveNotify(itm);
      }

      base.RemoveItem(index);
    }

    /// <summary>
    /// Inserts the item.
    /// </summary>
    /// <param name="index">The index.</param>
    /// <param name="item">The item.</param>
    protected override void InsertItem(int index, T item)
    {
      var tthis = this;
      // base.InsertItem raises ItemAdded, which queues the Insert before SetIdenties runs.
      // Identity values reach that change only through a later property change.
      base.InsertItem(index, item);
      tthis.SetIdenties(item);
      if (MonoCompatibility.UseMonoWorkaround)
      {
        tthis.MonoAddNotify(item);
      }
    }

    /// <summary>
    /// Finds the index of the matching record.
    /// </summary>
    /// <param name="item">The item.</param>
    /// <returns></returns>
    protected virtual int FindMatchingRecord(T item)
    {
      var tthis = this;
      tthis.FillPrimaryKeyFieldsList();

      // Linear scan per call, so merging m records into n rows costs about n*m key comparisons.
      for (int curIdx = 0; curIdx < tthis.Count; curIdx++)
      {
        T itm = tthis[curIdx];

        for (int pkCount = 0; pkCount < fPrimaryKeyFields.Length; pkCount++)
        {
          object originalVal1 = fPrimaryKeyFields[pkCount].GetValue(item, new object[0]);
          object originalVal2 = fPrimaryKeyFields[pkCount].GetValue(itm, new object[0]);

          // Both keys null counts as equal for this field. A null on just one side fails the
          // match, either here or through Equals(null) below.
          if (originalVal1 == null && originalVal2 == null)
          {
            continue;
          }

          if (originalVal1 == null && originalVal2 != null)
          {
            itm = default(T);
            break;
          }

          if (!originalVal1.Equals(originalVal2))
          {
            itm = default(T);
            break;
          }
        }

        // itm is nulled on any key mismatch, so non-null means every key field matched. The first
        // match wins.
        if (itm != null)
        {
          return curIdx;
        }
      }

      return -1;
    }

    /// <summary>
    /// Clears the items.
    /// </summary>
    protected override void ClearItems()
    {
      var tthis = this;
      if (!MonoCompatibility.UseMonoWorkaround)
      {
        // Clearing goes straight to the base class, so no Delete changes are queued for the
        // removed items.
        base.ClearItems();
        return;
      }

      for (int i = 0; i < tthis.Count; i++)
      {
        tthis.MonoRemoveNotify(tthis[i]);
      }

      base.ClearItems();
    }

    /// <summary>
    /// Sets the item.
    /// </summary>
    /// <param name="index">The index.</param>
    /// <param name="item">The item.</param>
    protected override void SetItem(int index, T item)
    {
      var tthis = this;
      if (!MonoCompatibility.UseMonoWorkaround)
      {
        base.SetItem(index, item);
        return;
      }

      // Under the Mono workaround the list owns the PropertyChanged handlers. Every hook must be
      // paired with an unhook, or events repeat or old items keep firing.
      tthis.MonoRemoveNotify(tthis[index]);
      base.SetItem(index, item);
      tthis.MonoAddNotify(tthis[index]);
    }

    /// <summary>
    /// Monoes the add notify.
    /// </summary>
    /// <param name="obj">The obj.</param>
    protected void MonoAddNotify(object obj)
    {
      var o = obj as INotifyPropertyChanged;
      if (o != null)
      {
        o.PropertyChanged += Child_PropertyChanged;
      }
    }

    /// <summary>
    /// Monoes the remove notify.
    /// </summary>
    /// <param name="obj">The obj.</param>
    protected void MonoRemoveNotify(object obj)
    {
      var o = obj as INotifyPropertyChanged;
      if (o != null)
      {
        o.PropertyChanged -= Child_PropertyChanged;
      }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DABindingList{T}"/> class.
    /// </summary>
    /// <param name="table">The table.</param>
    public DABindingList(RemoteTable<T> table)
    {
      var tthis = this;
      this.fModifiedList = new Dictionary<T, DeltaChange>();
      this.fTable = table;
      this.fTable.DataAdapter.RegisterApplyChangesCallback(this as IDAApplyChangesCallback);
      tthis.FindAutoIncFields();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DABindingList&lt;T&gt;"/> class.
    /// </summary>
    /// <param name="dataAdapter">The data adapter.</param>
    public DABindingList(LinqRemoteDataAdapter dataAdapter) :
      this(dataAdapter.GetTable<T>())
    {
    }

    /// <summary>
    /// Saves the changes.
    /// </summary>
    /// <param name="dataAdapter">The data adapter.</param>
    public void SaveChanges(LinqRemoteDataAdapter dataAdapter)
    {
    }

    /// <summary>
    /// Cancels the pending changes.
    /// </summary>
    public void CancelChanges()
    {
      if (fModifiedList != null)
      {
        foreach (var kv in fModifiedList)
        {
          // Pending changes are withdrawn from the table, but item values in the list are not
          // restored.
          this.fTable.RemoveChange(kv.Value);
        }
      }
      this.fModifiedList.Clear();
    }

    /// <summary>
    /// Resets the changes.
    /// </summary>
    [Obsolete("ResetChanges() method is obsolete. Please use the CancelChanges() method instead.")]
    public void ResetChanges()
    {
      var tthis = this;
      tthis.CancelChanges();
    }

    /// <summary>
    /// Raises the ListChanged event.
    /// </summary>
    /// <param name="e"></param>
    protected override void OnListChanged(ListChangedEventArgs e)
    {
      var tthis = this;
      switch (e.ListChangedType)
      {
        case ListChangedType.ItemAdded:
          tthis.NotifyAction(tthis[e.NewIndex], ChangeType.Insert);
          break;
        case ListChangedType.ItemChanged:
          if (tthis.Contains(tthis[e.NewIndex]))
          {
            tthis.EnqueueChange(tthis[e.NewIndex], e.PropertyDescriptor?.Name, ChangeType.Update);
          }
          break;
      }

      // Changes are queued above before this filter, so suppressing the event does not suppress
      // tracking.
      if (!tthis.IgnoreChange && !this.fIgnoreListChanged)
      {
        base.OnListChanged(e);
      }
    }


    /// <summary>
    /// Sets the auto inc values.
    /// </summary>
    /// <param name="item">The item.</param>
    public void SetIdenties(T item)
    {
      if (fIdentityFields != null)
      {
        using (var iterator = fIdentityFields.GetEnumerator())
        {
          while (iterator.MoveNext())
          {
            var field = iterator.Current;
            var fieldType = field.PropertyType;

            if (fieldType == typeof(Int32))
            {
              if ((int)field.GetValue(item, null) == 0)
              {
                // Only a zero value is replaced, so keys set by the caller are kept.
                // Convert.ToInt32 throws OverflowException if the next value exceeds the Int32
                // range.
                field.SetValue(item, Convert.ToInt32(fTable.Identity.GetNextValue()), null);
              }

              continue;
            }
            // Properties of any other type are left untouched, even if marked auto-increment.
            if (fieldType == typeof(Int64))
            {
              if ((long)field.GetValue(item, null) == 0)
              {
                field.SetValue(item, fTable.Identity.GetNextValue(), null);
              }
              continue;
            }

          }

        }
      }
    }

    /// <summary>
    /// Merges the record.
    /// </summary>
    /// <param name="item">The item.</param>
    public void MergeRecord(T item)
    {
      var tthis = this;
      tthis.FillPrimaryKeyFieldsList();

      // With no key fields FindMatchingRecord would match the first row, so merging is refused.
      if (fPrimaryKeyFields.Length == 0)
      {
        throw new DAException("Cannot merge records without a primary key");
      }

      int ndx = FindMatchingRecord(item);
      if (ndx == -1)
      {
        tthis.Add(item);
        return;
      }

      T itm = tthis[ndx];

      if (fAllFields == null)
      {
        fAllFields = typeof(T).GetProperties(BindingFlags.Instance | BindingFlags.Public);
      }

      for (int i = 0; i < fAllFields.Length; i++)
      {
        PropertyInfo currentField = fAllFields[i];
        // Key fields are never overwritten. Every other public read/write property, identity
        // fields included, is copied from the incoming record.
        if (Array.IndexOf(fPrimaryKeyFields, currentField) > -1)
        {
          continue;
        }

        if (!currentField.CanWrite || !currentField.CanRead)
        {
          continue;
        }

        currentField.SetValue(itm, currentField.GetValue(item, new object[0]), new object[0]);
      }
    }

    /// <summary>
    /// Merges the records.
    /// </summary>
    /// <param name="items">The items.</param>
    public void MergeRecords(T[] items)
    {
      var tthis = this;
      lock (tthis)
      {
        // While these flags are set, changes raised by merged records are not queued as pending
        // changes.
        tthis.IgnoreChange = true;
        this.fIgnoreListChanged = true;

        // Above ResetThreshold, per-item events are also suspended at the source. Every batch,
        // whatever its size, is followed by one Reset.
        if (items.Length > ResetThreshold)
        {
          tthis.RaiseListChangedEvents = false;
        }

        try
        {
          foreach (var item in items)
          {
            tthis.MergeRecord(item);
          }
        }
        finally
        {
          // fIgnoreListChanged is still true here, so the Reset raised by this setter is
          // swallowed. Only the Reset below reaches bound controls.
          tthis.IgnoreChange = false;
          this.fIgnoreListChanged = false;

          if (items.Length > ResetThreshold)
          {
            tthis.RaiseListChangedEvents = true;
          }
          OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }
      }
    }
  }
}
