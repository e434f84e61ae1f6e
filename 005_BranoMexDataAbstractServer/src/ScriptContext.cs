/*
 * Exposes one DataAbstractService and its current session to server-side scripts as a single
 * object that serves as the script context and the script session. Connection members read the
 * engine's connection definitions and the owner's connection name. Session members read and write
 * the wrapped session, which ChangeSession can replace. Role helpers rebuild the session's role
 * array.
 */
namespace BranoMex.DataAbstract.Server
{
    using System;
    using System.Collections.ObjectModel;
    using System.Data;
    using BranoMex.Common;
    using BranoMex.DataAbstract.Schema;
    using BranoMex.SDK.Server;

    public class ScriptContext : IScriptContext, IScriptSession, IServerScriptContext
    {
        private DataAbstractService fOwner;
        private BranoMex.SDK.Server.ISession fSession;

        // Connection Props
        public int CurrentConnection
        {
            // Returns the index of the owner's current connection among the engine's definitions.
            // The setter switches the owner by index through ConnectionName.
            get { return Engine.ConnectionManager.ConnectionDefinitions.IndexOfName(fOwner.Connection.Name); }
            set { fOwner.ConnectionName = Engine.ConnectionManager.ConnectionDefinitions[value].Name; }
        }

        public string CurrentConnectionName
        {
            get { return fOwner.ConnectionName; }
            set { fOwner.ConnectionName = value; }
        }

        public int ConnectionCount
        {
            get { return Engine.ConnectionManager.ConnectionDefinitions.Count; }
        }

        public string CurrentConnectionString
        {
            get { return fOwner.Connection.ConnectionString; }
        }

        public string CurrentConnectionType
        {
            get { return Engine.ConnectionManager.ConnectionDefinitions[fOwner.Connection.Name].ConnectionType; }
        }

        public ScriptContext(DataAbstractService owner, ISession session)
            : base()
        {
            fOwner = owner;
            fSession = session;
        }

        public void ChangeSession(ISession session)
        {
            fSession = session;
        }

        /// <summary>
        /// The other session members use fSession without a null check, so callers test Available
        /// first.
        /// </summary>
        public bool Available { get { return fSession != null; } }

        public bool New { get { return false; } }

        public bool Expired { get { return fSession.Expired; } }

        public string ID { get { return fSession.SessionID.ToString(); } }

        public bool IsServer { get { return true; } }

        public object this[string name]
        {
            get { return fSession[name]; }
            set { fSession[name] = value; }
        }

        public ReadOnlyCollection<string> Names { get { return fSession.Names; } }

        public string[] Roles
        {
            get
            {
                return fSession.Roles;
            }
            set
            {
                fSession.Roles = value;
            }
        }

        public Schema Schema
        {
            get { return fOwner.ServiceSchema; }
        }

        public int Timeout
        {
            get { return fSession.Timeout; }
        }

        public IScriptSession Session { get { return this; } }

        /// <summary>
        /// Appends by copying into an array one longer and assigning it back. A role already
        /// present, matched case-insensitively, is skipped, and a null or empty role throws from
        /// HasRole.
        /// </summary>
        public void AddRole(string role)
        {
            if (HasRole(role))
                return;
            string[] sa = fSession.Roles;

            string[] sb = new string[(sa == null ? 0 : sa.Length) + 1];
            if (sa != null)
                Array.Copy(sa, sb, sa.Length);
            sb[sb.Length - 1] = role;
            fSession.Roles = sb;
        }

        /// <summary>
        /// Matching ignores case with ordinal comparison. A null Roles array counts as empty.
        /// </summary>
        public bool HasRole(string role)
        {
            if (String.IsNullOrEmpty(role))
                throw new ArgumentException("role");
            string[] sa = fSession.Roles;
            int count = sa == null ? 0 : sa.Length;
            for (int i = 0; i < count; i++)
            {
                if (String.Equals(sa[i], role, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Counts matches and existing null entries, then copies the remaining entries into a
        /// shorter array. ["Admin", "User", null] minus "admin" gives vc = 2 and the result
        /// ["User"]. When nothing matches and no nulls exist, Roles is left untouched.
        /// </summary>
        public void RemoveRole(string role)
        {
            if (String.IsNullOrEmpty(role))
                throw new ArgumentException("role");
            string[] sa = fSession.Roles;
            if (sa == null)
                return;
            int vc = 0;
            for (int i = 0; i < sa.Length; i++)
            {
                if (String.Equals(sa[i], role, StringComparison.OrdinalIgnoreCase))
                {
                    sa[i] = null;
                    vc++;
                }
                else
                {
                    if (sa[i] == null)
                        vc++;
                }
            }
            if (vc == 0)
                return;
            string[] sb = new string[sa.Length - vc];

            int index = 0;
            for (int i = 0; i < sa.Length; i++)
            {
                if (sa[i] != null)
                {
                    sb[index] = sa[i];
                    index++;
                }
            }
            fSession.Roles = sb;
        }

        public string GetConnectionType(int index)
        {
            return Engine.ConnectionManager.ConnectionDefinitions[index].ConnectionType;
        }

        public string GetConnectionString(int index)
        {
            return Engine.ConnectionManager.ConnectionDefinitions[index].ConnectionString;
        }

        public string GetConnectionName(int index)
        {
            return Engine.ConnectionManager.ConnectionDefinitions[index].Name;
        }

        public IDataReader Fetch(string tableName, string[] fields, string whereClause, DataParameter[] parameters)
        {
            return null;
        }

        public IDataReader Fetch(string sql, DataParameter[] parameters)
        {
            return null;
        }

        public void ApplyChanges(Delta delta)
        {
        }

        /// <summary>
        /// The adapter runs against the owner service with DynamicSelect enabled.
        /// </summary>
        public DataAdapter CreateDataAdapter()
        {
            LocalDataAdapter adapter = new LocalDataAdapter(fOwner);
            adapter.DynamicSelect = true;
            return adapter;
        }

        public BaseCommand CreateCommandAdapter()
        {
            return new LocalCommand(fOwner);
        }
    }
}
