/*
 * Event-argument classes that hand a data adapter and the DataSet it is working on to event
 * handlers, along with whatever else each event needs: one table, a set of table names, a Delta, a
 * list of changes, or a login string. RemoteDataAdapterDataSetEventArgs is the shared base. The
 * table, delta, update-failure and reconcile classes extend it, either directly or through
 * RemoteDataAdapterEventArgs. LoginStringEventArgs stands apart from that chain. Most fields are
 * readonly and are set once in the constructor. The writable properties (ThrowException,
 * FailureMessage, Handled, Action, LoginString) are the only values a handler can change, so they
 * are what the code that raised the event can read back after the handlers have run.
 */
using System.Data;
using System.Collections.Generic;
using BranoMex.DataAbstract.Schema;

namespace BranoMex.DataAbstract
{
    public class RemoteDataAdapterDataTableEventArgs : RemoteDataAdapterDataSetEventArgs
    {
        readonly DataTable table;
        
        public RemoteDataAdapterDataTableEventArgs(BaseDataAdapter dataAdapter, DataSet ds, DataTable table) : base(dataAdapter, ds)
        {
            this.table = table;
        }

        public DataTable DataTable
        {
            get { return table; }
        }
    }

    public class RemoteDataAdapterDataSetEventArgs : System.EventArgs
    {
        //members
        readonly BaseDataAdapter dataAdapter;
        readonly DataSet ds;

        public RemoteDataAdapterDataSetEventArgs(BaseDataAdapter dataAdapter, DataSet ds)
        {
            this.dataAdapter = dataAdapter;
            this.ds = ds;
        }

        public BaseDataAdapter RemoteDataAdapter
        {
            get { return dataAdapter; }
        }
        public DataSet DataSet
        {
            get { return ds; }
        }
    }

    public class RemoteDataAdapterDataTableDeltaEventArgs : RemoteDataAdapterEventArgs
    {
        readonly DataTable dataTable;
        readonly Delta delta;
        
        /// <summary>
        /// The base DataSet and table-name array are both taken from the table itself, so the table
        /// must not be null. TableNameArray then always holds exactly one entry, table.TableName.
        /// </summary>
        public RemoteDataAdapterDataTableDeltaEventArgs(BaseDataAdapter dataAdapter, DataTable table, Delta delta)
                                                        : base(dataAdapter, table.DataSet, new string[] { table.TableName })
        {
            this.dataTable = table;
            this.delta = delta;
        }

        public DataTable DataTable
        {
            get { return dataTable; }
        }

        public Delta Delta
        {
            get { return delta; }
        }
    }

    public class RemoteDataAdapterEventArgs : RemoteDataAdapterDataSetEventArgs
    {
        public RemoteDataAdapterEventArgs(BaseDataAdapter dataAdapter, DataSet ds, string[] tableNames) : base(dataAdapter, ds)
        {
           // The array is stored by reference and not copied, so later changes to the caller's
           // array show through TableNameArray.
           this.tableNames = tableNames;
        }
        
        readonly string[] tableNames;
        
        public string[] TableNameArray
        {
            get { return tableNames; }
        }
    }

    public class RemoteDataAdapterUpdateFailureEventArgs : RemoteDataAdapterEventArgs
    {
        readonly List<DeltaChange> changes;
        bool throwException;
        string failureMessage;
        
        public RemoteDataAdapterUpdateFailureEventArgs(BaseDataAdapter dataAdapter, DataSet ds, string[] tableNames, List<DeltaChange> changes, string message) : base(dataAdapter, ds, tableNames)
        {
            this.changes = changes;
            // ThrowException starts out true, and it stays true unless a handler sets it to false.
            // FailureMessage starts with the message passed in, and handlers may replace it.
            throwException = true;
            failureMessage = message;
        }

        public List<DeltaChange> Changes
        {
            get { return changes; }
        }

        public bool ThrowException
        {
            get { return throwException; }
            set { throwException = value; }
        }

        public string FailureMessage
        {
            get { return failureMessage; }
            set { failureMessage = value; }
        }
    }

    public class ShowReconcleDialogEventArgs : RemoteDataAdapterDataSetEventArgs
    {
        readonly List<DeltaChange> changes;
        bool handled;
        
        /// <summary>
        /// Handled starts with whatever value the caller passes. A handler can change it, and the
        /// new value can be read back through the property.
        /// </summary>
        public ShowReconcleDialogEventArgs(BaseDataAdapter dataAdapter, DataSet ds, List<DeltaChange> changes, bool isHandled) : base(dataAdapter, ds)
        {
            this.changes = changes;
            handled = isHandled;
        }

        public List<DeltaChange> Changes
        {
            get { return changes; }
        }
        public bool Handled
        {
            get { return handled; }
            set { handled = value; }
        }
    }

    /// <summary>
    /// This class is not tied to any adapter or DataSet. LoginString is read-write, so a handler
    /// can replace the string it was given.
    /// </summary>
    public class LoginStringEventArgs : System.EventArgs
    {
        private string loginString;

        public LoginStringEventArgs(string loginString)
        {
            this.loginString = loginString;
        }

        public string LoginString
        {
            get { return this.loginString; }
            set { loginString = value; }
        }
    }

    public class ShowReconcileRecordInAppUIEventArgs : RemoteDataAdapterDataSetEventArgs
    {
        readonly DeltaChange change;
        bool eHandled;
        ReconcileDialogAction eAction;

        /// <summary>
        /// Handled and Action both start from the caller's values. Either one can be overwritten by
        /// handlers.
        /// </summary>
        public ShowReconcileRecordInAppUIEventArgs(BaseDataAdapter dataAdapter, DataSet ds, DeltaChange change, bool isHandled, ReconcileDialogAction reconcileAction) : base(dataAdapter, ds)
        {
            this.change = change;
            eHandled = isHandled;
            eAction = reconcileAction;
        }

        public DeltaChange Change
        {
            get { return change; }
        }
        public bool Handled
        {
            get { return eHandled; }
            set { eHandled = value; }
        }
        public ReconcileDialogAction Action 
        {
            get { return eAction; }
            set { eAction = value; }
        }
    }
}
