/*
 * Builds a searched CASE expression from an ordered list of WHEN branches and an optional ELSE
 * value, and writes them back as SQL text. Branches print in list order, each preceded by a space.
 */
using System.Collections.Generic;

namespace BranoMex.DataAbstract.Server.DASQL
{
    public class CaseConditionalExpression : Expression
    {
        private readonly IList<ConditionalExpression> _conditions;
        private Expression _defaultValue;

        public CaseConditionalExpression(Tokenizer parser)
            : base(parser)
        {
            _conditions = new List<ConditionalExpression>();
        }

        public IList<ConditionalExpression> Conditions
        {
            get { return _conditions; }
        }

        public Expression DefaultValue
        {
            get { return _defaultValue; }
            set { _defaultValue = value; }
        }

        public override void Reconstruct(SqlQueryBuilder builder)
        {
            builder.Append("CASE");

            if (_conditions != null)
                foreach (var condition in _conditions)
                {
                    builder.Append(" ");
                    condition.Reconstruct(builder);
                }

            // With no default the ELSE part is left out, so one branch and no default gives "CASE
            // WHEN (c) THEN v END".
            if (_defaultValue != null)
            {
                builder.Append(" ELSE ");
                _defaultValue.Reconstruct(builder);
            }

            builder.Append(" END");
        }
    }
}
