namespace BranoMex.DataAbstract.Server {
    /// <summary>
    /// A dictionary element.
    /// </summary>
    internal class ODataElement {
        /// <summary>
        /// Name, value and type are all plain strings, fixed at construction. Nothing is checked,
        /// so a null is stored and returned as given.
        /// </summary>
        private readonly string mName;

        /// <summary>
        /// Constructs a new <see cref="ODataElement"/>.
        /// </summary>
        /// <param name="name">The name of the element.</param>
        /// <param name="value">The value of the element.</param>
        /// <param name="type">The type.</param>
        public ODataElement(string name, string value, string type) {
            mName = name;
            mValue = value;
            mType = type;
        }

        /// <summary>
        /// The name of the element.
        /// </summary>
        public string Name {
            get {
                return mName;
            }
        }

        private readonly string mValue;

        /// <summary>
        /// The value of the element.
        /// </summary>
        public string Value {
            get {
                return mValue;
            }
        }

        private readonly string mType;

        /// <summary>
        /// The type of the element.
        /// </summary>
        public string Type {
            get {
                return mType;
            }
        }
    }
}
