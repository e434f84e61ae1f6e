/*
 * Adapts the SQL Server macro set: the date macro truncates GetDate() to midnight by flooring its
 * float day count, and Trim emits LTRIM(RTRIM(...)) on the first argument.
 */
namespace BranoMex.DataAbstract.Server
{
    public class MSSQL2005MacroProcessor : MSSQLMacroProcessor
    {
        protected override string Date(string[] parameters)
        {
            return "CONVERT(DATETIME,FLOOR(CONVERT(FLOAT,GetDate())))";
        }

        protected override string Trim(string[] parameters)
        {
            return string.Format("LTRIM(RTRIM({0}))", parameters[0]);
        }

        public override SqlMacroProcessor GetNewInstance()
        {
            return new MSSQL2005MacroProcessor();
        }
    }
}
