/*
 * Gives LINQ-style query and change-tracking access to remote tables, keeping one remote table per
 * entity type. Queries are translated into table requests and fetched through the abstract
 * FetchData or BeginFetchData that subclasses supply; FillMethod then turns each reader into a
 * list or value. NewRow, InsertRow, UpdateRow and DeleteRow record DeltaChange entries in each
 * table's Changes, numbered per table name, and link each entity object to its change through
 * DeltaOrigin so repeated edits reuse that change. ApplyChanges snapshots the pending deltas,
 * sends them, then merges the returned changes, marks sent ones resolved, propagates new key
 * values to related tables, merges and drops resolved changes, and may throw for failures. Tables,
 * change numbering and row edits are guarded by fSyncRoot; results of asynchronous queries wait in
 * a dictionary keyed by query expression until they are taken.
 */
namespace BranoMex.DataAbstract.Linq
{
    using BranoMex.DataAbstract.Schema;
    using BranoMex.DataAbstract.Server;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Drawing;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Reflection;
    using System.Text;
    using System.ComponentModel;

    [ToolboxBitmap(typeof(RemoteDataAdapter), "Glyphs.RemoteDataAdapter.bmp")]
    public abstract class LinqDataAdapter : BaseDataAdapter
    {
        /// <summary>
        /// One remote table per entity CLR type, created lazily by GetTable&lt;T&gt; and walked by
        /// every change-processing step.
        /// </summary>
        private IDictionary<Type, IRemoteTable> fTables;
        /// <summary>
        /// Change-number counters keyed by table name with ordinal comparison; CancelChanges clears
        /// them, so numbering for every table restarts at the generator's base value.
        /// </summary>
        private IDictionary<string, AutoIncGenerator> fDeltaChangeIdGenerators;
        /// <summary>
        /// Results produced by asynchronous fetches, keyed by the query's expression instance;
        /// every access locks on this dictionary itself rather than on fSyncRoot.
        /// </summary>
        private IDictionary<Expression, object> fAsyncResults;
        /// <summary>
        /// Weak references, so registering a callback does not keep it alive; entries whose target
        /// has been collected are pruned when registering and when triggering.
        /// </summary>
        private LinkedList<WeakReference> fApplyChangesCallbacks;
        /// <summary>
        /// Lock for fTables, the change-number generators and all row-edit methods.
        /// </summary>
        protected object fSyncRoot;

        private bool fUseDynamicWhere;
        private bool fUseBindableClass;
        private EventHandler fOnApplyChanges;
        /// <summary>
        /// Execute expects fillMethod to be called with the index of a request in the arrays passed
        /// here, the column offsets to read, and the reader positioned for that request.
        /// </summary>
        protected internal abstract void FetchData(TableRequestInfo[] request, string[] tableName, Action<int, int[], IDataReader> fillMethod);
        protected internal abstract IAsyncResult BeginFetchData(TableRequestInfo[] tableRequest, string[] tableNames, Action<int, int[], IDataReader> fillMethod, AsyncCallback callback, object state);
        protected internal abstract void EndFetchData(IAsyncResult ar);

        /// <summary>
        /// Shared by every constructor; UseBindableClass starts as true, matching its DefaultValue
        /// attribute.
        /// </summary>
        private void Init()
        {
            fSyncRoot = new object();
            fUseDynamicWhere = false;

            fUseBindableClass = true;

            this.fTables = new Dictionary<Type, IRemoteTable>();
            this.fDeltaChangeIdGenerators = new Dictionary<string, AutoIncGenerator>(StringComparer.Ordinal);
            fAsyncResults = new Dictionary<Expression, object>();
            fApplyChangesCallbacks = new LinkedList<WeakReference>();
        }

        protected LinqDataAdapter()
        {
            Init();
        }

        protected LinqDataAdapter(bool avoidLicenseCheck)
            : base(avoidLicenseCheck)
        {
            Init();
        }

        protected LinqDataAdapter(IContainer container)
            : base(container)
        {
            Init();
        }

        /// <summary>
        /// Returns true only when a script provider is set and a schema is available, loading the
        /// schema first when AutoLoadScripts is on; the row-edit methods call it before each script
        /// hook, and it re-assigns the provider's Context to this adapter on every successful call.
        /// </summary>
        public bool InitScriptProvider()
        {
            if (this.ScriptProvider != null)
            {
                if ((fSchema == null) && (this.AutoLoadScripts))
                    ReadSchema(false);
                if (fSchema != null)
                {
                    this.ScriptProvider.Context = this;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Under fSyncRoot, forgets all change-number generators and asks each table to cancel its
        /// own changes; asynchronous query results are left untouched.
        /// </summary>
        public void CancelChanges()
        {
            lock (fSyncRoot)
            {
                fDeltaChangeIdGenerators.Clear();

                foreach (var item in fTables)
                {
                    IRemoteTable table = item.Value;
                    table.CancelChanges();
                }
            }
        }
      
        
        /// <summary>
        /// Builds two arrays parallel to the queries, the expression and the translated request for
        /// each, which Execute and BeginExecute later index by the position reported back in the
        /// fill callback.
        /// </summary>
        private void PrepareQueries(IQueryable[] query, out RequestData[] request, out Expression[] expression)
        {
            if (query == null)
            {
                throw new ArgumentNullException("Query");
            }

            request = new Server.RequestData[query.Length];
            expression = new Expression[query.Length];

            for (int i = 0; i < query.Length; i++)
            {
                expression[i] = query[i].Expression;
                // The query's provider is used as the remote table that translates its expression.
                request[i] = ((query[i].Provider as IRemoteTable)).Translate(query[i].Expression);
                // A request without a table name gets a positional name, so the query at index 2
                // is sent as "@DASQL_2".
                if ((request[i].TableName == null || request[i].TableName.Length == 0))
                    request[i].TableName = "@DASQL_" + i;
            }

        }

        /// <summary>
        /// Decides which fields take a slot in a change's value arrays; every row-edit method
        /// applies the same filter and advances its currentValue index only for these fields, so
        /// with fields Id (key), Name (logged), Notes (neither) and Stamp (auto-refresh) the slots
        /// are Id 0, Name 1, Stamp 2.
        /// </summary>
        static bool IsFieldExpectedInDelta(SchemaField field)
        {
            return ((field.LogChanges || field.InPrimaryKey) || field.ServerAutoRefresh);
        }

        /// <summary>
        /// Returns the new value of masterField from the first change in masterDelta whose old
        /// value equals oldValue; oldValue must not be null, which SyncRelatedFields ensures by
        /// skipping null values before calling.
        /// </summary>
        static bool DeltaContainsUpdatedKeyValue(Delta masterDelta, string masterField, object oldValue, out object newValue)
        {
            if (masterDelta != null)
            {
                foreach (var loopMasterChange in masterDelta)
                {
                    if (oldValue.Equals(loopMasterChange.OldValues[masterField]))
                    {
                        newValue = loopMasterChange.NewValues[masterField];
                        return true;
                    }
                }
            }

            newValue = null;
            return false;
        }

        #region Change Delta Null Key Processing

        /// <summary>
        /// Post-increment counter starting at 1100: the first call returns 1100, the next 1101. It
        /// has no locking of its own; every caller in this class reaches it through
        /// GetDeltaChangeId while holding fSyncRoot.
        /// </summary>
        class AutoIncGenerator
        {
            const int BASE_COUNTER_VALUE = 1100;

            int fCounter;

            public AutoIncGenerator()
            {
                fCounter = BASE_COUNTER_VALUE;
            }

            public int GetNextValue()
            {
                int result = fCounter;
                fCounter++;

                return result;
            }
        }

        /// <summary>
        /// Records, when built, the change numbers of each delta by name; EndApplyChanges reads
        /// them only when its async result is of this type, and otherwise processes with null
        /// deltas and ids.
        /// </summary>
        protected class LinqDataUpdateAsyncResult : DataUpdateAsyncResult
        {
            private readonly IDictionary<string, int[]> fDeltaChangeIds;

            public LinqDataUpdateAsyncResult(AsyncCallback callback, Delta[] deltas)
                : base(callback, deltas)
            {
                fDeltaChangeIds = GetChangeIdsWithTableNames(deltas);
            }

            public IDictionary<string, int[]> DeltaChangeIds
            {
                get { return fDeltaChangeIds; }
            }
        }


        /// <summary>
        /// Creates the table's generator on first use, so the first change recorded for a table
        /// after construction or CancelChanges is numbered 1100.
        /// </summary>
        private int GetDeltaChangeId(string tableName)
        {
            AutoIncGenerator result;
            if (!fDeltaChangeIdGenerators.TryGetValue(tableName, out result))
            {
                result = new AutoIncGenerator();
                fDeltaChangeIdGenerators.Add(tableName, result);
            }

            return result.GetNextValue();
        }

        /// <summary>
        /// Maps each delta's name to its change numbers in delta order; if two deltas share a name,
        /// the later one overwrites the entry. ApplyChanges takes this before InternalUpdate so it
        /// reflects the changes as they were sent.
        /// </summary>
        private static IDictionary<string, int[]> GetChangeIdsWithTableNames(Delta[] deltas)
        {
            var result = new Dictionary<string, int[]>(deltas.Length);

            for (int i = 0; i < deltas.Length; i++)
            {
                Delta dlt = deltas[i];
                int[] changeIds = new int[dlt.Count];
                result[dlt.Name] = changeIds;
                for (int j = 0; j < dlt.Count; j++)
                {
                    changeIds[j] = dlt[j].ChangeID;
                }
            }

            return result;
        }

        /// <summary>
        /// Linear scan returning the position of the change with the given number, or -1 when the
        /// delta is null or has no such change.
        /// </summary>
        private static int GetChangeIndexByChangeId(Delta delta, int changeId)
        {
            if (delta != null)
            {
                int i = 0;
                foreach (var loopChange in delta)
                {
                    if (loopChange.ChangeID == changeId)
                    {
                        return i;
                    }
                    i++;
                }
            }

            return -1;
        }

        #endregion

        /// <summary>
        /// Finds the tracked change for an object by reference equality, since == on a
        /// class-constrained type parameter compares references; a field-for-field copy of a
        /// tracked row is not found and gets a new change.
        /// </summary>
        private static DeltaOrigin<T> FindDeltaOrigin<T>(RemoteTable<T> table, T data)
            where T : class, new()
        {
            for (int i = 0; i < table.OriginalChanges.Count; i++)
            {
                if (table.OriginalChanges[i].Value == data)
                {
                    return table.OriginalChanges[i];
                }
            }

            return null;
        }


        #region Change Processing - Get Remote Tables

        /// <summary>
        /// Several entity types can map to one table name, so every matching table is returned,
        /// compared ordinally; an unknown name yields an empty list.
        /// </summary>
        private IList<IRemoteTable> GetRemoteTables(string tableName)
        {
            IList<IRemoteTable> result = new List<IRemoteTable>(4);
            if (fTables != null)
            {
                foreach (KeyValuePair<Type, IRemoteTable> kvp in fTables)
                {
                    if (String.Equals(tableName, kvp.Value.TableName, StringComparison.Ordinal))
                    {
                        result.Add(kvp.Value);
                    }
                }
            }

            return result;
        }

        #endregion


        #region Change Processing - Call Back Registry

        /// <summary>
        /// Prunes collected callbacks first, then appends the new one; passing null only prunes.
        /// </summary>
        internal void RegisterApplyChangesCallback(IDAApplyChangesCallback cb)
        {
            LinkedListNode<WeakReference> node = fApplyChangesCallbacks.First;
            while (node != null)
            {
                LinkedListNode<WeakReference> next = node.Next;
                if (!node.Value.IsAlive)
                    node.List.Remove(node);
                node = next;
            }

            if (cb != null)
                fApplyChangesCallbacks.AddLast(new WeakReference(cb as object));
        }

        /// <summary>
        /// Notifies live callbacks in registration order, drops dead ones, then raises
        /// OnApplyChanges. The apply methods call this before snapshotting pending deltas, so edits
        /// a handler queues here are included in that send.
        /// </summary>
        protected virtual void TriggerApplyChanges()
        {
            LinkedListNode<WeakReference> node = fApplyChangesCallbacks.First;
            while (node != null)
            {
                LinkedListNode<WeakReference> next = node.Next;
                IDAApplyChangesCallback callback = node.Value.Target as IDAApplyChangesCallback;
                if (callback != null)
                    callback.OnApplyChanges(this);
                else
                    node.List.Remove(node);
                node = next;
            }

            var handler = fOnApplyChanges;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
        #endregion


        /// <summary>
        /// For every table carrying a sent table name, flips pending changes whose number was sent
        /// to Resolved; changes in other states are left alone.
        /// </summary>
        private void MarkPendingDeltasAsResolved(IDictionary<string, int[]> pendinglDeltaChangeIds)
        {
            if (pendinglDeltaChangeIds != null)
            {
                foreach (KeyValuePair<string, int[]> loopResultStatus in pendinglDeltaChangeIds)
                {
                    System.Collections.Generic.IList<IRemoteTable> tables = GetRemoteTables(loopResultStatus.Key);
                    for (int i = 0; i < tables.Count; i++)
                    {
                        Delta deltaInTable = tables[i].Changes;
                        if (deltaInTable == null)
                            continue;

                        int[] changeIds = loopResultStatus.Value;
                        // Sorts the caller's array in place because BinarySearch needs ascending
                        // order: ids [1102, 1100] become [1100, 1102].
                        Array.Sort(changeIds);
                        foreach (DeltaChange loopChange in deltaInTable)
                        {
                            if (loopChange.Status != ChangeStatus.Pending)
                                continue;

                            if (Array.BinarySearch(changeIds, loopChange.ChangeID) >= 0)
                            {
                                loopChange.Status = ChangeStatus.Resolved;
                            }
                        }
                    }
                }
            }
        }

        #region Change Processing - Related Fields
        /// <summary>
        /// Propagates changed key values across relations: for each property with relation
        /// attributes, a change's value in that field is looked up among the related table's
        /// changes by old key, and the matching new key is written into this change. For example,
        /// if the related table's change has old key 1100 and new key 57, a detail change whose
        /// field holds 1100 gets 57 in its NewValues.
        /// </summary>
        private void SyncRelatedFields()
        {
            if (fTables != null)
            {
                foreach (KeyValuePair<Type, IRemoteTable> kvp in fTables)
                {
                    IRemoteTable thisTable = kvp.Value;
                    PropertyInfo[] pisWithRelation = thisTable.GetPropertiesWithRelation();
                    if (pisWithRelation == null)
                        continue;
                    for (int p = 0; p < pisWithRelation.Length; p++)
                    {
                        PropertyInfo pi = pisWithRelation[p];
                        // A property can carry several relation attributes, each naming a related
                        // table and field.
                        IEnumerable<RelationAttribute> relationAttributes = MemberInfoHelpers.GetCustomAttributes<RelationAttribute>(pi, false);
                        if (relationAttributes == null)
                            continue;
                        foreach (RelationAttribute attrib in relationAttributes)
                        {
                            var tables = GetRemoteTables(attrib.RelationTableName);
                            if (tables.Count == 0)
                                continue;

                            string fieldName = pi.Name;
                            // A FieldNameAttribute overrides the property name as the key into the
                            // change's value collections.
                            FieldNameAttribute fieldNameAttribute = MemberInfoHelpers.GetCustomAttribute<FieldNameAttribute>(pi, false);
                            if (fieldNameAttribute != null)
                                fieldName = fieldNameAttribute.Name;

                            for (int t = 0; t < tables.Count; t++)
                            {
                                IRemoteTable relationTable = tables[t];
                                // Caches found lookups per related table so a repeated value is
                                // not rescanned; values with no match are not cached and are
                                // searched again each time.
                                Dictionary<object, object> changes = new Dictionary<object, object>();
                                Delta thisTableChanges = thisTable.Changes;

                                if (thisTableChanges != null)
                                {
                                    foreach (DeltaChange change in thisTableChanges)
                                    {
                                        // Prefers the old value; an insert with no old value for
                                        // this field falls back to its new value.
                                        object value = change.OldValues[fieldName];
                                        if ((value == null) && (change.Type == ChangeType.Insert))
                                            value = change.NewValues[fieldName];

                                        if (value == null)
                                            continue;


                                        object result;
                                        if (changes.ContainsKey(value))
                                        {
                                            result = changes[value];
                                        }
                                        else
                                        {
                                            bool found = DeltaContainsUpdatedKeyValue(relationTable.Changes, attrib.RelationFieldName, value, out result);

                                            if (!found)
                                                continue;

                                            changes.Add(value, result);
                                        }

                                        // Written whenever a match was found, even if the new key
                                        // equals the old one.
                                        change.NewValues[fieldName] = result;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs after SyncRelatedFields, so each table merges changes that already carry the
        /// propagated key values.
        /// </summary>
        private void MergeTableDeltas()
        {
            if (fTables == null)
                return;

            foreach (KeyValuePair<Type, IRemoteTable> kvp in fTables)
            {
                IRemoteTable table = kvp.Value;
                table.MergeChanges();
            }
        }
        #endregion

        #region Merge Change Processing

        /// <summary>
        /// Collects failures from every returned delta through CheckFailures, removes resolved
        /// changes from all tables, then throws if needed; removal comes first so resolved changes
        /// are dropped even when the exception is raised.
        /// </summary>
        private void ThrowExceptionForFailedChangeDeltas(Delta[] deltas)
        {
            List<DeltaChange> failures = new List<DeltaChange>();
            StringBuilder message = new StringBuilder();
            if (deltas != null)
            {
                foreach (var delta in deltas)
                {
                    CheckFailures(delta, failures, message);
                }
            }
            RemoveResolvedChanges();

            ThrowFailures(failures, message.ToString());
        }

        private void RemoveResolvedChanges()
        {
            if (fTables == null)
                return;

            foreach (var item in fTables)
            {
                var delta = item.Value.Changes;
                // Walks backwards so RemoveAt does not shift the entries not yet visited.
                for (int i = (delta.Count - 1); i >= 0; i--)
                {
                    if (delta[i].Status == ChangeStatus.Resolved)
                        delta.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Throws only when there is at least one failure and FailureBehavior is RaiseException or
        /// Both; otherwise the failures are ignored here.
        /// </summary>
        protected void ThrowFailures(List<DeltaChange> changes, string failureMessage)
        {
            if ((changes.Count > 0) && ((FailureBehavior == BranoMex.DataAbstract.FailureBehavior.RaiseException) ||
                (FailureBehavior == BranoMex.DataAbstract.FailureBehavior.Both)))
            {
                throw new DAUpdatesFailedException("One or more updates failed to apply on the server.\r\n\r\n" + failureMessage, changes.ToArray());
            }
        }


        /// <summary>
        /// Under fSyncRoot, clones every non-empty table delta so the snapshot sent to the server
        /// is separate from later edits; when nothing is pending the result is an empty array.
        /// </summary>
        protected Delta[] GetPendingDeltas()
        {
            List<Delta> pendingDeltas = new List<Delta>(fTables.Count);
            lock (fSyncRoot)
            {
                var deltas = fTables.Values;
                foreach (var table in deltas)
                {
                    if (table.Changes.Count > 0)
                    {
                        Delta cloned = table.Changes.Clone() as Delta;
                        pendingDeltas.Add(cloned);
                    }
                }
            }

            var pendingDeltaArray = pendingDeltas.ToArray();
            return pendingDeltaArray;
        }

        /// <summary>
        /// The order matters: returned changes replace local ones by number, the numbers sent are
        /// then marked resolved, keys are propagated using the merged values, tables merge, and
        /// finally resolved changes are removed and failures reported.
        /// </summary>
        protected void ProcessPendingChangeDeltas(
            Delta[] serverDeltas,
            IDictionary<string, int[]> originalDeltaChangeIds)
        {
            MergeChangeDeltasIntoTableDeltas(serverDeltas);
            MarkPendingDeltasAsResolved(originalDeltaChangeIds);
            SyncRelatedFields();
            MergeTableDeltas();
            ThrowExceptionForFailedChangeDeltas(serverDeltas);
        }

        /// <summary>
        /// Runs the whole update inside the Updating critical section; the same deltas array given
        /// to InternalUpdate is then processed as the server's deltas, with the change numbers
        /// captured before the call identifying what was sent.
        /// </summary>
        public void ApplyChanges()
        {
            TriggerApplyChanges();

            EnterCriticalSection(DataAdapterStatus.Updating);
            try
            {
                Delta[] deltas = GetPendingDeltas();
                IDictionary<string, int[]> changeIds = GetChangeIdsWithTableNames(deltas);
                InternalUpdate(deltas);
                ProcessPendingChangeDeltas(deltas, changeIds);
            }
            finally
            {
                ExitCriticalSection();
            }
        }

        /// <summary>
        /// Holds the critical section only while taking the snapshot and leaves it before the
        /// asynchronous update starts; EndApplyChanges re-enters it to process the result.
        /// </summary>
        public IAsyncResult BeginApplyChanges(AsyncCallback cb, object state)
        {
            TriggerApplyChanges();

            EnterCriticalSection(DataAdapterStatus.Updating);
            Delta[] deltas = null;
            try
            {
                deltas = GetPendingDeltas();
            }
            finally
            {
                ExitCriticalSection();
            }

            return BeginInternalUpdate(deltas, cb, state);
        }

        /// <summary>
        /// If the result is not a LinqDataUpdateAsyncResult, deltas and ids are null: nothing is
        /// merged or marked resolved and no failure is thrown, but related-field sync, table
        /// merging and removal of resolved changes still run.
        /// </summary>
        public void EndApplyChanges(IAsyncResult ar)
        {
            EnterCriticalSection(DataAdapterStatus.Updating);
            try
            {
                EndInternalUpdate(ar);
                LinqDataUpdateAsyncResult updateResult = ar as LinqDataUpdateAsyncResult;
                Delta[] deltas = (updateResult != null) ? updateResult.Deltas : null;
                IDictionary<string, int[]> changeIds = (updateResult != null) ? updateResult.DeltaChangeIds : null;
                ProcessPendingChangeDeltas(deltas, changeIds);
            }
            finally
            {
                ExitCriticalSection();
            }
        }

        /// <summary>
        /// For each returned delta, every local table with that name has the local change carrying
        /// the same change number replaced by the returned change; returned changes with no local
        /// counterpart are skipped.
        /// </summary>
        private void MergeChangeDeltasIntoTableDeltas(Delta[] serverDeltas)
        {
            if (serverDeltas == null)
                return;

            foreach (Delta loopDelta in serverDeltas)
            {
                var tables = GetRemoteTables(loopDelta.Name);
                for (int i = 0; i < tables.Count; i++)
                {
                    Delta tableDelta = tables[i]?.Changes;
                    if (tableDelta == null)
                        continue;
                    foreach (DeltaChange loopChange in loopDelta)
                    {
                        int index = GetChangeIndexByChangeId(tableDelta, loopChange.ChangeID);
                        if (index < 0)
                        {
                            continue;
                        }
                        tableDelta[index] = loopChange;
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Null equals only null; otherwise arrays match when lengths and every byte agree, so {1,
        /// 2} and {1, 2} are equal while {1, 2} and {1, 2, 3} are not.
        /// </summary>
        public static bool CompareBytes(byte[] a, byte[] b)
        {
            if (a == null)
                return b == null;
            if (b == null)
                return false;

            if (a.Length != b.Length)
                return false;

            for (int i = 0; i < a.Length; i++)
                if (a[i] != b[i])
                    return false;

            return true;
        }

        /// <summary>
        /// Turns one fetched reader into the query's result: enumerable expression types are
        /// streamed through EnumerableQueryResult, others are read fully into rows first. The
        /// request's Reader projection is then applied, and enumerable results are copied into a
        /// list.
        /// </summary>
        internal object FillMethod(int[] offsets, IDataReader reader, RequestData request, Expression expression)
        {
            var lambdaExpression = expression as LambdaExpression;
            QueryResult queryResult;

            if (Utilities.FindEnumerable(expression.Type) != null)
            {
                // Stream the query results
                queryResult = new EnumerableQueryResult(reader, offsets);
            }
            else
            {
                // Materialize the query results on the client
                var results = new List<object[]>();
                while (reader.Read())
                {
                    // Each row takes one value per offset, where offsets[i] is the reader column
                    // for slot i; offsets [2, 0] produce [column 2, column 0], and null offsets
                    // give empty rows.
                    object[] loopResult = new Object[offsets?.Length ?? 0];
                    for (int i=0;i < offsets?.Length ; i++)
                        loopResult[i] = reader.GetValue(offsets[i]);
                    
                    results.Add(loopResult);
                }

                queryResult = new CloningQueryResult(results);
            }

            object result;

            if (lambdaExpression != null)
            {
                // For a lambda query expression the result is an invocation expression built from
                // request.Reader and a constant holding the query result, not an evaluated value.
                result = Expression.Invoke(request.Reader, Expression.Constant(queryResult));
            }
            else
            {
                // Create a delegate for the expression and execute it on the client against the query results
                result = (request.Reader.Compile() as Func<QueryResult, object>).Invoke(queryResult);
            }

            // A DABindingList attached to the request's remote table is used only when bindable
            // classes are on, the element type equals the table's element type, and the type is a
            // class with a parameterless constructor; otherwise a plain List<T> is built.
            if (queryResult is EnumerableQueryResult)
            {
                Type elementType = Utilities.GetElementType(expression.Type);

                bool useBindableClass = this.UseBindableClass;

                if (request.RemoteTable.ElementType != elementType)
                    useBindableClass = false;

                IList list = (useBindableClass && elementType.IsClass && (elementType.GetConstructor(new Type[] { }) != null)) ?
                (IList)Activator.CreateInstance(typeof(DABindingList<>).MakeGenericType(elementType), request.RemoteTable as object) :
                (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));

                var listWithChangeNotification = list as IDABindingList;
                // Change notification is switched off while the loaded items are added and
                // switched back on afterwards.
                if (listWithChangeNotification != null)
                    listWithChangeNotification.IgnoreChange = true;
                var enumerable = result as System.Collections.IEnumerable;
                if (enumerable != null)
                {
                    var enumerator = enumerable.GetEnumerator();
                    try
                    {
                        while (enumerator.MoveNext())
                        {
                            var item = enumerator.Current;
                            list.Add(item);
                        }
                    }
                    finally
                    {
                        var disposable = enumerator as System.IDisposable;
                        if (disposable != null)
                            disposable.Dispose();
                    }
                }
                if (listWithChangeNotification != null)
                    listWithChangeNotification.IgnoreChange = false;
                result = (object)list;
            }
            else if (this.UseBindableClass && (result != null) && (expression.Type.IsClass && (expression.Type.GetConstructor(Type.EmptyTypes) != null)))
            {
                // check if the returned type has table name
                var tableNameAttribute = TypeHelpers.GetCustomAttribute<TableNameAttribute>(expression.Type, true);
                if (tableNameAttribute != null)
                {
                    // get remote table adapter for the return type
                    var asRemoteTable = request.RemoteTable as IRemoteTable;
                    if (expression.Type != asRemoteTable.GetType())
                    {
                        // The parameterless GetTable overload is invoked by reflection for the
                        // returned object's type to get its remote table.
                        var method = this.GetType().GetMethod("GetTable", new Type[0]);
                        var methodT = method.MakeGenericMethod(expression.Type);
                        asRemoteTable = methodT.Invoke(this, null) as IRemoteTable;
                    }

                    var singleRecordList = (IDABindingList)Activator.CreateInstance(typeof(DABindingList<>).MakeGenericType(expression.Type), asRemoteTable as object);
                    singleRecordList.IgnoreChange = true;
                    singleRecordList.Add(result);
                    singleRecordList.IgnoreChange = false;
                }
            }

            return result;
        }
        
        /// <summary>
        /// Creates a row and, when bindable classes are on, records it as an insert; with
        /// UseBindableClass off the object is returned untracked. Properties and Schema.Fields are
        /// read with the same index, so they must be aligned.
        /// </summary>
        public virtual T NewRow<T>()
            where T : class, new()
        {
            T row = Activator.CreateInstance<T>();

            if (!UseBindableClass)
                return row;
            RemoteTable<T> remoteTable = GetTable<T>();

            lock (fSyncRoot)
            {
                DeltaChange change = new DeltaChange(remoteTable.Changes, GetDeltaChangeId((remoteTable as IRemoteTable).TableName));
                change.Type = ChangeType.Insert;

                int currentValue = 0;


                for (int i = 0; i < remoteTable.Properties.Length; i++)
                {
                    var loopField = remoteTable.Schema.Fields[i];
                    if (!IsFieldExpectedInDelta(loopField))
                        continue;

                    change.NewValues[currentValue] = remoteTable.Properties[i].GetValue(row, null);

                    DataType dataType = remoteTable.Schema.Fields[i].DataType;
                    // The casts unbox, so an AutoInc property must hold an int and a LargeAutoInc
                    // property a long, else an InvalidCastException is thrown; a zero value counts
                    // as unset.
                    bool fieldIsNull =
                        ((dataType == DataType.AutoInc) && ((int)change.NewValues[currentValue] == 0)) ||
                        ((dataType == DataType.LargeAutoInc) && ((long)change.NewValues[currentValue] == 0));

                    if (fieldIsNull)
                    {
                        if (dataType == DataType.AutoInc)
                        {
                            // An unset auto-increment key takes the table identity's next value,
                            // written both into the row and into the change.
                            int value = Convert.ToInt32(remoteTable.Identity.GetNextValue());
                            remoteTable.Properties[i].SetValue(row, value, null);
                            change.NewValues[currentValue] = value;
                        }
                        else // Must be LargeAutoInc (if not AutoInc)
                        {
                            long value = remoteTable.Identity.GetNextValue();
                            remoteTable.Properties[i].SetValue(row, value, null);
                            change.NewValues[currentValue] = value;
                        }
                    }

                    if (remoteTable.Schema.Fields[i].InPrimaryKey)
                    {
                        // Key fields get an old value equal to the new one, which is what
                        // SyncRelatedFields matches against when the server returns a different
                        // key.
                        change.OldValues[currentValue] = change.NewValues[currentValue];
                    }

                    currentValue++;
                }

                var notifyChange = row as INotifyPropertyChanged;
                if (notifyChange != null)
                {
                    // Rows that raise PropertyChanged get an InsertWorker holding the row, its
                    // table and this change, subscribed to that event.
                    var worker = new InsertWorker<T>(row, this.GetTable<T>(), change);
                    notifyChange.PropertyChanged += worker.Changed;
                }

                // Script Provider
                if (InitScriptProvider())
                    ScriptProvider.OnNewRow(new LinqRowWrapper<T>(this.GetTable<T>() as IRemoteTable, row) as IRowHelper);

                // Queued only after the script hook has run; the DeltaOrigin lets InsertRow,
                // UpdateRow and DeleteRow find this change again for the same object.
                remoteTable.Changes.Add(change);
                remoteTable.OriginalChanges.Add(new DeltaOrigin<T>(row, change));
            }

            return row;
        }

        /// <summary>
        /// Records an insert for an object; if it is already tracked, for example after NewRow, its
        /// existing Insert change is refreshed instead of a second one being queued, and a tracked
        /// update or delete throws. Field handling matches NewRow.
        /// </summary>
        public virtual DeltaChange InsertRow<T>(T data)
            where T : class, new()
        {
            RemoteTable<T> remoteTable = GetTable<T>();

            lock (fSyncRoot)
            {
                DeltaOrigin<T> fullToDelta = FindDeltaOrigin<T>(remoteTable, data);
                DeltaChange change;
                if (fullToDelta == null)
                {
                    change = new DeltaChange(remoteTable.Changes, GetDeltaChangeId((remoteTable as IRemoteTable).TableName));

                    change.Type = ChangeType.Insert;
                }
                else
                {
                    change = fullToDelta.Change;
                    if (change.Type != ChangeType.Insert)
                    {
                        throw new DAException("Object cannot be inserted once more after it has been queued for UPDATE or DELETE");
                    }
                }

                int currentValue = 0;
                for (int i = 0; i < remoteTable.Properties.Length; i++)
                {
                    var loopField = remoteTable.Schema.Fields[i];
                    if (!IsFieldExpectedInDelta(loopField))
                        continue;

                    change.NewValues[currentValue] = remoteTable.Properties[i].GetValue(data, null);

                    DataType dataType = loopField.DataType;
                    bool fieldIsNull =
                        ((dataType == DataType.AutoInc) && ((int)change.NewValues[currentValue] == 0)) ||
                        ((dataType == DataType.LargeAutoInc) && ((long)change.NewValues[currentValue] == 0));

                    if (fieldIsNull)
                    {
                        if (dataType == DataType.AutoInc)
                        {
                            int value = Convert.ToInt32(remoteTable.Identity.GetNextValue());
                            remoteTable.Properties[i].SetValue(data, value, null);
                            change.NewValues[currentValue] = value;
                        }
                        else // Must be LargeAutoInc (if not AutoInc)
                        {
                            long value = remoteTable.Identity.GetNextValue();
                            remoteTable.Properties[i].SetValue(data, value, null);
                            change.NewValues[currentValue] = value;
                        }
                    }

                    if (loopField.InPrimaryKey)
                    {
                        change.OldValues[currentValue] = change.NewValues[currentValue];
                    }

                    currentValue++;
                }

                // Script Provider
                if (InitScriptProvider())
                    ScriptProvider.OnNewRow(new LinqRowWrapper<T>(this.GetTable<T>() as IRemoteTable, data) as IRowHelper);

                if (fullToDelta == null)
                {
                    remoteTable.Changes.Add(change);
                    remoteTable.OriginalChanges.Add(new DeltaOrigin<T>(data, change));
                }

                return change;
            }
        }

        /// <summary>
        /// Without an original copy, only key fields get old values, read from the row itself.
        /// </summary>
        public virtual DeltaChange UpdateRow<T>(T data) where T : class, new()
        {
            return UpdateRow<T>(null, data);
        }

        /// <summary>
        /// Records an update for newData, or refreshes the change already tracked for it; a tracked
        /// insert stays an Insert with new values, and a tracked delete throws. When an existing
        /// change is reused, originalData is ignored and only key old values are set, from newData.
        /// </summary>
        public virtual DeltaChange UpdateRow<T>(T originalData, T newData) where T : class, new()
        {
            RemoteTable<T> remoteTable = GetTable<T>();

            lock (fSyncRoot)
            {
                bool updateOriginalRowValues = (originalData == null);

                DeltaOrigin<T> origin = FindDeltaOrigin<T>(remoteTable, newData);
                DeltaChange change;
                if (origin == null)
                {
                    change = new DeltaChange(remoteTable.Changes, GetDeltaChangeId((remoteTable as IRemoteTable).TableName));

                    change.Type = ChangeType.Update;
                }
                else
                {
                    change = origin.Change;
                    if (change.Type == ChangeType.Delete)
                    {
                        throw new DAException("Object cannot be updated after it has been queued for DELETE");
                    }

                    updateOriginalRowValues = true;
                }

                int currentValue = 0;

                for (int i = 0; i < remoteTable.Properties.Length; i++)
                {
                    if (!IsFieldExpectedInDelta(remoteTable.Schema.Fields[i]))
                        continue;

                    if (updateOriginalRowValues)
                    {
                        if (remoteTable.Schema.Fields[i].InPrimaryKey)
                        {
                            change.OldValues[currentValue] = remoteTable.Properties[i].GetValue(newData, null);
                        }
                    }
                    else
                    {
                        // With an original copy, every delta field's old value comes from it, so
                        // non-key changes can be compared against the previous state.
                        change.OldValues[currentValue] = remoteTable.Properties[i].GetValue(originalData, null);
                    }

                    change.NewValues[currentValue] = remoteTable.Properties[i].GetValue(newData, null);

                    currentValue++;
                }

                // Script Provider
                if (InitScriptProvider())
                    ScriptProvider.BeforePost(change as IRowHelper);

                if (origin == null)
                {
                    remoteTable.Changes.Add(change);
                    remoteTable.OriginalChanges.Add(new DeltaOrigin<T>(newData, change));
                }

                return change;
            }
        }

        /// <summary>
        /// Records a delete using old values only. A tracked update is turned into a delete in
        /// place; a tracked insert is removed from Changes and OriginalChanges and the returned
        /// change is left unqueued, since origin is not null; a repeated delete throws.
        /// </summary>
        public virtual DeltaChange DeleteRow<T>(T data)
            where T : class, new()
        {
            RemoteTable<T> remoteTable = GetTable<T>();

            lock (fSyncRoot)
            {
                DeltaOrigin<T> origin = FindDeltaOrigin<T>(remoteTable, data);
                DeltaChange change;
                if (origin == null)
                {
                    change = new DeltaChange(remoteTable.Changes, GetDeltaChangeId((remoteTable as IRemoteTable).TableName));
                }
                else
                {
                    change = origin.Change;

                    switch (change.Type)
                    {
                        case ChangeType.Insert:
                            remoteTable.Changes.Remove(change);
                            remoteTable.OriginalChanges.Remove(origin);
                            break;

                        case ChangeType.Update:
                            break;

                        case ChangeType.Delete:
                            throw new DAException("Object is already queued for DELETE");
                    }
                }

                change.Type = ChangeType.Delete;

                int currentValue = 0;
                for (int i = 0; i < remoteTable.Properties.Length; i++)
                {
                    if (!IsFieldExpectedInDelta(remoteTable.Schema.Fields[i]))
                        continue;

                    // Only old values are filled; new values already on a converted update stay as
                    // they were.
                    change.OldValues[currentValue] = remoteTable.Properties[i].GetValue(data, null);
                    currentValue++;
                }

                // Script Provider
                if (InitScriptProvider())
                    ScriptProvider.BeforeDelete(change as IRowHelper);

                if (origin == null)
                {
                    remoteTable.Changes.Add(change);
                    remoteTable.OriginalChanges.Add(new DeltaOrigin<T>(data, change));
                }

                return change;
            }
        }

        /// <summary>
        /// Uses ICloneable when the object supports it; otherwise copies every mapped property onto
        /// a new instance, so reference-typed properties are shared between source and copy.
        /// </summary>
        public virtual T CloneTable<T>(T source)
            where T : class, new()
        {
            var cloneable = source as ICloneable;
            if (cloneable != null)
                return cloneable.Clone() as T;
            
            RemoteTable<T> remoteTable = GetTable<T>();
            T result = Activator.CreateInstance<T>();

            for (int i = 0; i < remoteTable.Properties.Length; i++)
                remoteTable.Properties[i].SetValue(result, remoteTable.Properties[i].GetValue(source, null), null);

            return result;
        }
        /// <summary>
        /// Checks the dictionary without the lock first, then re-checks under fSyncRoot before
        /// creating, so each type gets exactly one table even when two callers race to create it.
        /// </summary>
        public virtual RemoteTable<T> GetTable<T>()
            where T : class, new()
        {
            IRemoteTable result;
            if (fTables.TryGetValue(typeof(T), out result))
                return result as RemoteTable<T>;

            lock (fSyncRoot)
            {
                if (fTables.TryGetValue(typeof(T), out result))
                    return result as RemoteTable<T>;

                result = new RemoteTable<T>(this);
                fTables.Add(typeof(T), result);
                return result as RemoteTable<T>;
            }
        }

        /// <summary>
        /// With no parameters the table itself is returned; otherwise the table query is wrapped by
        /// ParameterizedRequest with those parameters.
        /// </summary>
        public virtual RemoteTableQuery<T> GetTable<T>(params DataParameter[] parameters)
            where T : class, new()
        {
            RemoteTable<T> result = GetTable<T>();

            if ((parameters == null) || (parameters.Length == 0))
                return result;
            return (RemoteTableQuery<T>)ParameterizedRequest.WithParameters<T>(result as IQueryable<T>, parameters);
        }

        /// <summary>
        /// Plain values become unnamed DataParameters in the given order, so GetTable&lt;T&gt;(5,
        /// "x") passes two positional parameters.
        /// </summary>
        public virtual RemoteTableQuery<T> GetTable<T>(params object[] parameters)
            where T : class, new()
        {
            int numArgs = (parameters == null) ? 0 : parameters.Length;

            if (numArgs == 0)
                return GetTable<T>();

            DataParameter[] paramArray = new DataParameter[numArgs];
            for (int i = 0; i < (numArgs); i++)
            {
                paramArray[i] = new DataParameter("", parameters[i]);
            }

            return GetTable<T>(paramArray);
        }

        #region Properties

        [Category("Options")]
        public bool UseDynamicWhere
        {
            get { return fUseDynamicWhere; }
            set { fUseDynamicWhere = value; }
        }

        [Category("Options")]
        [DefaultValue(true)]
        public bool UseBindableClass
        {
            get { return fUseBindableClass; }
            set { fUseBindableClass = value; }
        }

        #endregion

        #region Events

        public event EventHandler OnApplyChanges
        {
            // Handlers are combined into the delegate that TriggerApplyChanges invokes after the
            // weak callbacks.
            add { fOnApplyChanges = (EventHandler)Delegate.Combine(fOnApplyChanges, value); }
            remove { fOnApplyChanges = (EventHandler)Delegate.Remove(fOnApplyChanges, value); }
        }

        #endregion
        /// <summary>
        /// Fetches all queries in one synchronous FetchData call and returns results aligned with
        /// the queries by index; an entry whose callback never ran stays null, and a null query
        /// array throws in PrepareQueries first.
        /// </summary>
        public object[] Execute(IQueryable[] query)
        {
            RequestData[] request;
            Expression[] expression;

            PrepareQueries(query, out request, out expression);

            object[] lResult = new object[query?.Length ?? 0];
            FetchData(
                request.Select(item => item.RequestInfo).ToArray(),
                request.Select(item => item.TableName).ToArray(),
                delegate (int index, int[] offsets, IDataReader reader)
                {
                    lResult[index] = FillMethod(offsets, reader, request[index], expression[index]);
                });

            return lResult;
        }

        #region Async Call Handling

        /// <summary>
        /// Carries the expression and request arrays alongside the inner fetch's async result,
        /// which EndExecute unwraps.
        /// </summary>
        private class LinqDataAdapterAsyncState : AsyncResultWrapper
        {
            private readonly Expression[] fExpression;
            private readonly RequestData[] fRequestInfo;


            public LinqDataAdapterAsyncState(AsyncCallback callback, Expression[] expression, RequestData[] request)
                : base(callback)
            {
                fExpression = expression;
                fRequestInfo = request;
            }


            public Expression[] Expression
            {
                get { return fExpression; }
            }

            public RequestData[] RequestInfo
            {
                get { return fRequestInfo; }
            }
        }

        /// <summary>
        /// Starts one asynchronous fetch for all queries; results are not returned through
        /// EndExecute but stored in fAsyncResults under each query's expression, to be taken later
        /// through CheckAsyncResult.
        /// </summary>
        public IAsyncResult BeginExecute(IQueryable[] query, AsyncCallback callback, object state)
        {
            RequestData[] request;
            Expression[] expression;

            PrepareQueries(query, out request, out expression);

            LinqDataAdapterAsyncState lResult = new LinqDataAdapterAsyncState(callback, expression, request);
            TableRequestInfo[] lRequestInfo = new TableRequestInfo[lResult.RequestInfo?.Length ?? 0];
            string[] lTableNames = new string[lResult.RequestInfo?.Length ?? 0];

            for (int i = 0; i < (lResult.RequestInfo?.Length ?? 0); i++)
            {
                lRequestInfo[i] = lResult.RequestInfo[i].RequestInfo;
                lTableNames[i] = lResult.RequestInfo[i].TableName;
            }

            lResult.AsyncResult = BeginFetchData(
                lRequestInfo,
                lTableNames,
                delegate (int index, int[] offsets, IDataReader reader)
                {
                    // Locks the dictionary, as CheckAsyncResult, ClearAsyncResults and
                    // RemoveAsyncResult do, since fills and lookups go through the same map.
                    lock (fAsyncResults)
                    {
                        fAsyncResults[expression[index]] = FillMethod(offsets, reader, request[index], expression[index]);
                    }
                },
                lResult.Callback,
                state
            );

            return lResult;
        }

        public void EndExecute(IAsyncResult ar)
        {
            // Completes the inner fetch only; the result argument must be the object returned by
            // BeginExecute.
            EndFetchData((ar as LinqDataAdapterAsyncState).AsyncResult);
        }

        /// <summary>
        /// Take-once lookup: a stored result is removed as it is returned, so a second call for the
        /// same expression returns null, as does a call before the fill has run.
        /// </summary>
        internal object CheckAsyncResult(Expression expression)
        {
            object lResult = null;
            lock (fAsyncResults)
            {
                if (fAsyncResults.TryGetValue(expression, out lResult))
                    fAsyncResults.Remove(expression);
            }

            return lResult;
        }

        /// <summary>
        /// Discards every stored asynchronous result that has not been taken yet.
        /// </summary>
        public void ClearAsyncResults()
        {
            lock (fAsyncResults)
                fAsyncResults.Clear();
        }

        public void RemoveAsyncResult(IQueryable query)
        {
            lock (fAsyncResults)
            {
                // Discards the stored result for this query's expression instance, if any.
                fAsyncResults.Remove(query.Expression);
            }
        }

        #endregion
    }
}
