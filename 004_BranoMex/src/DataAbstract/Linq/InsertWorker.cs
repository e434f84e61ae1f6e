/*
 * Keeps a pending insert's new values in step with its object: each property-change notification
 * copies the changed property into the delta change and then runs the script provider's
 * before-post hook.
 */
using System.ComponentModel;
using BranoMex.DataAbstract.Script;

namespace BranoMex.DataAbstract.Linq {
    internal class InsertWorker< T > where T : class, new() {
        private readonly T fData;
        private readonly RemoteTable< T > fTable;
        private readonly DeltaChange fChange;

        public InsertWorker( T data, RemoteTable< T > table, DeltaChange change ) {
            fData = data;
            fTable = table;
            fChange = change;
        }

        public void Changed( object sender, PropertyChangedEventArgs e ) {
            int index = fChange.Delta.GetFieldIndexInValueArray( e.PropertyName );
            // A negative index means the delta has no such field, so nothing is copied.
            if( index >= 0 ) {
                // The value-array index is also used for the table's properties, so both must
                // share one field order.
                fChange.NewValues[ index ] = fTable.Properties[ index ].GetValue( fData, null );
            }
            // Runs even when the property had no field.
            if( fTable.DataAdapter.InitScriptProvider() ) {
                fTable.DataAdapter.ScriptProvider.BeforePost( fChange as IRowHelper );
            }
        }
    }
}
