/*
 * Represents a parenthesised, comma-separated list of expressions, such as one row of a VALUES
 * constructor, and rebuilds it as SQL text.
 */
using System.Collections.Generic;

namespace BranoMex.DataAbstract.Server.Sql
{
    /// <summary>
    /// A value list is a list of expressions separated by a comma.
    /// </summary>
    public sealed class ValueList : Expression
    {
        public override void Reconstruct(OutputOptions output)
        {
            ValueList clause = this;
            // Items 1 and 2 render as "(1, 2)", and an empty list still writes "()".
            output.Append("(");
            for (int i = 0; i < clause.Items.Count; i++)
            {
                if (i > 0)
                    output.Append(", ");
                clause.Items[i].Reconstruct(output);
            }
            output.Append(")");
        }

        #region Fields
        /// <summary>
        /// Items starts empty and has only a getter, so callers add expressions in place.
        /// </summary>
        private List<Expression> fItems = new List<Expression>();
        public List<Expression> Items
        {
            get { return fItems; }
        }
        #endregion
        #region Constructors
        public ValueList()
            : base()
        {
        }
        public ValueList(SourcePosition position)
            : base(position)
        {
        }
        public ValueList(Tokenizer parser)
            : base(parser)
        {
        }
        #endregion
    }
}
