/*
 * A named value that MacroParser substitutes for a matching identifier. The name is uppercased
 * once at construction, while Value stays null until it is set and can change afterwards.
 */
namespace BranoMex.DataAbstract.Server
{
    public class MacroVariable
    {
        private readonly string _name;

        private string _value;

        public MacroVariable(string name)
        {
            this._name = name.ToUpperInvariant();
        }

        public string Name
        {
            get
            {
                return this._name;
            }
        }

        public string Value
        {
            get
            {
                return this._value;
            }

            set
            {
                this._value = value;
            }
        }
    }
}
