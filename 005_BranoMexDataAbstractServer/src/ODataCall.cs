/*
 * Represents a function-call node of an OData filter tree, holding a name and its argument
 * filters. ToString prints it as "name(arg1, arg2)" using each argument's own ToString. SQL
 * generation is refused: reaching GenerateSQLWhere always throws ODataException, so a filter that
 * leads SQL generation to this node cannot be turned into a WHERE clause.
 */
using System.Text;
using BranoMex.DataAbstract.Schema;

namespace BranoMex.DataAbstract.Server {
    internal class ODataCall : ODataFilter {
        private readonly string mName;

        public ODataCall(string name, params ODataFilter[] args) {
            mName = name;
            mArgs = args;
        }

        public string Name {
            get {
                return mName;
            }
        }

        private readonly ODataFilter[] mArgs;

        public ODataFilter[] Arguments {
            get {
                return mArgs;
            }
        }

        public override ODataFilterKind Kind {
            get {
                return ODataFilterKind.Call;
            }
        }

        public override string ToString() {
            var sb = new StringBuilder();
            sb.Append(mName);
            sb.Append('(');
            // mArgs is null when the caller passes a null array for the params argument; that case
            // and an empty array both print "name()".
            if (mArgs != null) {
                for (int i = 0; i < mArgs.Length; i++) {
                    var arg = mArgs[i];
                    if (i != 0) {
                        sb.Append(", ");
                    }
                    sb.Append(arg);
                }
            }
            sb.Append(')');
            return sb.ToString();
        }

        public override void GenerateSQLWhere(SchemaDataTable schema, StringBuilder sb) {
            throw new ODataException("Calls not supported by DA SQL in OData filters");
        }
    }
}
