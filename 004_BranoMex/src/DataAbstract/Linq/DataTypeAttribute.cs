/*
 * Marks a property with a schema DataType value, stored at construction and read back through the
 * DataType property.
 */
using BranoMex.DataAbstract.Schema;

namespace BranoMex.DataAbstract.Linq
{
    [System.AttributeUsage(System.AttributeTargets.Property)]
    public class DataTypeAttribute : System.Attribute
    {
        private readonly DataType fDataType;

        public DataTypeAttribute(DataType dataType)
        {
            fDataType = dataType;
        }

        public DataType DataType
        {
            get
            {
                return fDataType;
            }
        }
    }
}
