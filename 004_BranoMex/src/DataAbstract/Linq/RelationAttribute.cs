/*
 * Pairs a table name with a field name on a property; AllowMultiple lets one property carry
 * several such pairs.
 */
namespace BranoMex.DataAbstract.Linq
{
    [System.AttributeUsage(System.AttributeTargets.Property, AllowMultiple = true)]
    public class RelationAttribute : System.Attribute
    {
        private readonly string fRelationTableName;
        private readonly string fRelationFieldName;

        /// <summary>
        /// Both arguments are stored as given, with no checks, so either may be null.
        /// </summary>
        public RelationAttribute(string table, string field)
        {
            fRelationTableName = table;
            fRelationFieldName = field;
        }

        public string RelationTableName
        {
            get
            {
                return fRelationTableName;
            }
        }

        public string RelationFieldName
        {
            get
            {
                return fRelationFieldName;
            }
        }
    }
}
