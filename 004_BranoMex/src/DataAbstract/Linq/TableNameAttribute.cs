/*
 * Class-level attribute holding one name string, set once in the constructor and exposed read-only
 * through Name.
 */
namespace BranoMex.DataAbstract.Linq
{
    [System.AttributeUsage(System.AttributeTargets.Class)]
    public class TableNameAttribute : System.Attribute
    {
        private readonly string fName;

        public TableNameAttribute(string name)
        {
            fName = name;
        }

        public string Name
        {
            get
            {
                return fName;
            }
        }
    }
}
