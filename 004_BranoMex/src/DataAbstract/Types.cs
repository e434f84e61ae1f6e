/*
 * Shared delegates, enums and string constants for the data layer. The delegates give handler
 * signatures for login-string events, original-row lookups on a delta change and field-value
 * reads, and the enums give reconcile-dialog and script choices.
 */
using System.Data;
using BranoMex.DataAbstract;
using BranoMex.DataAbstract.Schema;
using BranoMex.DataAbstract.Parsing;
using BranoMex.DataAbstract.Utils;
using BranoMex.SDK;

namespace BranoMex.DataAbstract {
    public delegate void LoginStringEventHandler(object sender, LoginStringEventArgs e);

    public delegate void OnGetOriginalRowEventHandler(DeltaChange sender, OnGetOriginalRowEventEventArgs e);

    public delegate void ReadFieldValueEventHandler(object Value);

    public enum ReconcileDialogAction {
        None,
        Skip,
        Cancel
    }

    public static class SchemaConsts {
        public const string ExtPropertySchemaName = "Schema";
        public const string LogChanges = "LogChanges";
    }

    public enum ScriptKind {
        Server,
        ClientAndServer
    }

    public enum ScriptObjectKind {
        /// <summary>
        /// Other is the first member, so it is the default value (0) of any ScriptObjectKind field
        /// that is never assigned.
        /// </summary>
        Other,
        DataTable,
        Command,
        LoginProvider
    }

}
