/*
 * Holds a shared class name suffix constant and a callback signature for SQL macro identifiers
 * that are not recognised.
 */
using BranoMex.DataAbstract.Data;
using BranoMex.DataAbstract.Schema;

namespace BranoMex.DataAbstract.Server
{
    public static class MacroProcessorConsts
    {
        public const string MacroProcessorClassSuffix = "MacroProcessor";
    }

    public delegate void UnknownSqlMacroIdentifierEventHandler(object sender, UnknownSqlMacroIdentifierEventArgs e);
}// namespace BranoMex.DataAbstract.Server
