/*
 * Represents a two-operand node of an OData filter tree, turns it into a parenthesized SQL WHERE
 * fragment and collects equality parameters from it. GenerateSQLWhere writes the left operand, an
 * SQL operator and the right operand, calling GenerateSQLWhere on each child so nested nodes build
 * the whole expression in order. TryGetSqlParameters walks the same tree and records "parameter eq
 * value" pairs into a shared dictionary. Both methods may swap the operands in place when the left
 * one is a null value, so Left and Right can differ after either call.
 */
using System.Text;
using BranoMex.DataAbstract.Schema;

namespace BranoMex.DataAbstract.Server {
    internal class ODataBinary : ODataFilter {
        /// <summary>
        /// Not readonly, unlike mOperator, because the Eq/Ne handling swaps mLeft and mRight in
        /// place.
        /// </summary>
        private ODataFilter mLeft;

        public ODataBinary(ODataFilter left, ODataFilter right, ODataBinaryOperator op) {
            mLeft = left;
            mRight = right;
            mOperator = op;
        }

        private ODataFilter mRight;

        public ODataFilter Left {
            get {
                return mLeft;
            }
            private set {
                mLeft = value;
            }
        }

        public ODataFilter Right {
            get {
                return mRight;
            }
            private set {
                mRight = value;
            }
        }

        private readonly ODataBinaryOperator mOperator;

        public ODataBinaryOperator Operator {
            get {
                return mOperator;
            }
        }

        public override ODataFilterKind Kind {
            get {
                return ODataFilterKind.Binary;
            }
        }

        public override string ToString() {
            return mLeft + " " + mOperator + " " + mRight;
        }

        public override void GenerateSQLWhere(SchemaDataTable schema, StringBuilder sb) {
            // A node whose direct operand is a Parameter writes the always-true "(1=1)" and
            // nothing else, so it adds no condition to the WHERE clause; only TryGetSqlParameters
            // reads such operands.
            if (mLeft.Kind == ODataFilterKind.Parameter || mRight.Kind == ODataFilterKind.Parameter) {
                sb.Append("(1=1)");
                return;
            }
            sb.Append('(');
            switch (mOperator) {
                case ODataBinaryOperator.Eq:
                case ODataBinaryOperator.Ne:
                    // A null literal on the left is moved to the right, so "null eq Name" is
                    // handled like "Name eq null" and emits "(Name IS NULL)"; the swap stays on
                    // the node afterwards.
                    if (mLeft.Kind == ODataFilterKind.Value && ((ODataValue)mLeft).Value == null) {
                        // swap args
                        ODataFilter r = mLeft;
                        mLeft = mRight;
                        mRight = r;
                    }
                    // In SQL, comparing with NULL through = or <> matches no rows, so a null right
                    // operand becomes IS NULL for Eq and IS NOT NULL for Ne.
                    if (mRight.Kind == ODataFilterKind.Value && ((ODataValue)mRight).Value == null) {
                        mLeft.GenerateSQLWhere(schema, sb);
                        if (mOperator == ODataBinaryOperator.Eq) {
                            sb.Append(" IS NULL");
                        }
                        else {
                            sb.Append(" IS NOT NULL");
                        }
                    }
                    else {
                        mLeft.GenerateSQLWhere(schema, sb);
                        if (mOperator == ODataBinaryOperator.Eq) {
                            sb.Append(" = ");
                        }
                        else {
                            sb.Append(" <> ");
                        }

                        mRight.GenerateSQLWhere(schema, sb);
                    }
                    break;
                // Covers every operator other than Eq and Ne; an operator missing from the inner
                // switch writes both operands with nothing between them.
                default:
                    mLeft.GenerateSQLWhere(schema, sb);
                    switch (mOperator) {
                        case ODataBinaryOperator.Add:
                            sb.Append(" + ");
                            break;
                        case ODataBinaryOperator.And:
                            sb.Append(" AND ");
                            break;
                        case ODataBinaryOperator.Div:
                            sb.Append(" / ");
                            break;
                        case ODataBinaryOperator.Ge:
                            sb.Append(" >= ");
                            break;
                        case ODataBinaryOperator.Gt:
                            sb.Append(" > ");
                            break;
                        case ODataBinaryOperator.Le:
                            sb.Append(" <= ");
                            break;
                        case ODataBinaryOperator.Lt:
                            sb.Append(" < ");
                            break;
                        case ODataBinaryOperator.Mod:
                            sb.Append(" % ");
                            break;
                        case ODataBinaryOperator.Mul:
                            sb.Append(" * ");
                            break;
                        case ODataBinaryOperator.Or:
                            sb.Append(" OR ");
                            break;
                        case ODataBinaryOperator.Sub:
                            sb.Append(" - ");
                            break;
                    }

                    mRight.GenerateSQLWhere(schema, sb);
                    break;
            }

            // Each node except the placeholder is wrapped in parentheses, so nesting keeps its
            // grouping, e.g. "((Age > 18) AND (Name IS NOT NULL))".
            sb.Append(')');
        }

        /// <summary>
        /// Only Eq nodes add entries; the key is the parameter node's ToString and the first value
        /// stored for a key wins over later ones.
        /// </summary>
        public override bool TryGetSqlParameters(SchemaDataTable schema, System.Collections.Generic.Dictionary<string, string> parameters) {
            if (mOperator == ODataBinaryOperator.Eq) {
                if (mLeft.Kind == ODataFilterKind.Value && ((ODataValue)mLeft).Value == null) {
                    // swap args
                    ODataFilter r = mLeft;
                    mLeft = mRight;
                    mRight = r;
                }
                // A parameter is recorded only when it ends up on the left; "5 eq @p" adds
                // nothing, while "null eq @p" is swapped first and records the null value.
                if (mLeft.Kind == ODataFilterKind.Parameter && mRight.Kind == ODataFilterKind.Value) {
                    var key = mLeft.ToString();
                    if (!parameters.ContainsKey(key)) {
                        parameters.Add(key, ((ODataValue)mRight).ToParameterString());
                    }
                }
            }
            // Both children are visited whatever the operator, so parameters inside And/Or
            // branches are collected too.
            mLeft.TryGetSqlParameters(schema, parameters);
            mRight.TryGetSqlParameters(schema, parameters);
            // Always returns false; the result of the call is the filled dictionary.
            return default(bool);
        }
    }
}
