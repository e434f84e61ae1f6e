/*
 * Represents a call to a function by name with any number of argument expressions, and writes it
 * back as "name(arg1, arg2)". The constructor creates the parameter list, and callers fill it
 * through the Parameters property.
 */
using System.Collections.Generic;

namespace BranoMex.DataAbstract.Server.DASQL
{
    public class CustomFunctionExpression : FunctionExpression
    {
        private readonly List<Expression> _parameters;
        private string _identifier;

        public CustomFunctionExpression(Tokenizer parser)
            : base(parser)
        {
            _parameters = new List<Expression>();
        }

        public string Identifier
        {
            get { return _identifier; }
            set { _identifier = value; }
        }

        public List<Expression> Parameters
        {
            get { return _parameters; }
        }

        public override void Reconstruct(SqlQueryBuilder builder)
        {
            var element = this;

            builder.Append(_identifier);
            builder.Append("(");

            // A separator precedes each argument after the first; with no arguments the output is
            // just "name()".
            for (var index = 0; index < element.Parameters.Count; index++)
            {
                if (index > 0)
                {
                    builder.Append(", ");
                }

                element.Parameters[index].Reconstruct(builder);
            }

            builder.Append(")");
        }
    }
}
