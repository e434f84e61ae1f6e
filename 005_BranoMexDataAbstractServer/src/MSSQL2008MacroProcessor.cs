/*
 * Reuses the SQL Server macro set, overriding only Trim to emit LTRIM(RTRIM(...)) on the first
 * argument.
 */
namespace BranoMex.DataAbstract.Server
{
    public class MSSQL2008MacroProcessor : MSSQLMacroProcessor
    {
        protected override string Trim(string[] parameters)
        {
            return string.Format("LTRIM(RTRIM({0}))", parameters[0]);
        }

        public override SqlMacroProcessor GetNewInstance()
        {
            return new MSSQL2008MacroProcessor();
        }
    }
}
