/*
 * Helpers for joining two DataTables in memory. CreateResultTable builds an empty table whose
 * columns are the left table's followed by the right table's, with clashing names renamed.
 * CompareValues orders two cell values of the same runtime type.
 */
namespace BranoMex.DataAbstract.Server.Sql
{
    using System;
    using System.Data;

    /// <summary>
    /// Join implementation algorithms.
    /// </summary>
    internal class Joins
    {
        /// <summary>
        /// Only each column's name and DataType are carried over, and the table is named result
        /// with no rows.
        /// </summary>
        private static DataTable CreateResultTable(DataTable left, DataTable right)
        {
            var resultTable = new DataTable("result");

            foreach (DataColumn item in left.Columns)
            {
                resultTable.Columns.Add(item.ColumnName, item.DataType);
            }

            // A right column whose name is taken gets the first free numeric suffix: with ID
            // already present it becomes ID1, and if ID1 is also taken the loop tries ID2.
            foreach (DataColumn item in right.Columns)
            {
                var columnName = item.ColumnName;
                int duplicate = 1;
                while (-1 != resultTable.Columns.IndexOf(columnName))
                {
                    columnName = item.ColumnName + duplicate.ToString();
                    duplicate++;
                }

                resultTable.Columns.Add(columnName, item.DataType);
            }

            return resultTable;
        }
        /// <summary>
        /// Both values must have the same runtime type or it throws, so an int and a long of equal
        /// value still mismatch. Strings compare ordinally, ignoring case. Any type outside the six
        /// listed, DBNull included, throws.
        /// </summary>
        private static int CompareValues(object left, object right)
        {
            if (!left.GetType().Equals(right.GetType()))
            {
                throw new Exception(string.Format("Types mismatch for {0} and {1}", left, right));
            }

            switch (left.GetType().Name)
            {
                case "Int32": return ((int)left).CompareTo((int)right);
                case "Int64": return ((long)left).CompareTo((long)right);
                case "Int16": return ((short)left).CompareTo((short)right);
                case "String": return string.Compare(left as string, right as string, StringComparison.OrdinalIgnoreCase);
                case "Decimal": return ((decimal)left).CompareTo((decimal)right);
                case "Double": return ((double)left).CompareTo((double)right);
                default:
                    break;
            }

            throw new Exception(string.Format("Type {0} is not supported yet", left.GetType().Name));
        }

        public static DataTable NestedLoopJoin(DataTable left, DataTable right, JoinType joinType, string condition)
        {
            throw new NotImplementedException("NestedLoopJoin is not implemented yet");
        }

        public static DataTable HashJoin(DataTable left, DataTable right, JoinType joinType, string condition)
        {
            throw new NotImplementedException("HashJoin is not implemented yet");
        }
    }
}
