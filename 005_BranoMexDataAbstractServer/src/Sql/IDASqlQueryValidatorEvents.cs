/*
 * Defines validator hooks: one checks a table, one returns a where expression for a named table.
 */
using BranoMex.DataAbstract.Expressions;
using BranoMex.DataAbstract.Schema;

namespace BranoMex.DataAbstract.Server.Sql
{
    public interface IDASqlQueryValidatorEvents
    {
        void ValidateDASqlTable(ValidateTableEventArgs e);
        WhereExpression RaiseBeforeGetTableDataEvent(string tableName);
    }
}
