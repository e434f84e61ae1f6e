/*
 * Attaches one name string to a property; the constructor's value is returned unchanged by Name.
 */
namespace BranoMex.DataAbstract.Linq
{
    [System.AttributeUsage(System.AttributeTargets.Property)]
    public class FieldNameAttribute : System.Attribute
    {
        private readonly string fName;

        public FieldNameAttribute(string name)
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
