/*
 * Represents one join step: an optional NATURAL, a join kind, the joined table and an optional ON
 * condition. The text it writes begins with a space, so it can follow the left-hand table
 * directly. Alias is delegated to the joined table, so reading or setting Alias on the join works
 * on the inner table's alias.
 */
using System;
using BranoMex.DataAbstract.Schema;

namespace BranoMex.DataAbstract.Server.DASQL
{
    public sealed class TableJoinReferenceElement : TableReferenceElement
    {
        private bool _natural;
        private JoinType _type;
        private TableReferenceElement _table;
        private Expression _condition;

        public bool Natural
        {
            get { return _natural; }
            set { _natural = value; }
        }

        public JoinType Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public TableReferenceElement Table
        {
            get { return _table; }
            set { _table = value; }
        }

        public Expression Condition
        {
            get { return _condition; }
            set { _condition = value; }
        }

        public override string Alias
        {
            // Table must be set before Alias is used, because both accessors go through it.
            get { return _table.Alias; }
            set { _table.Alias = value; }
        }

        public override void Reconstruct(SqlQueryBuilder builder)
        {
            if (_natural)
            {
                builder.Append(" NATURAL");
            }

            // Each listed kind writes its keyword with a leading space. A kind not listed writes
            // nothing, leaving a bare " JOIN ", as in " NATURAL JOIN t".
            switch (_type)
            {
                case JoinType.Inner:
                {
                    builder.Append(" INNER");
                    break;
                }
                case JoinType.Left:
                {
                    builder.Append(" LEFT");
                    break;
                }
                case JoinType.LeftOuter:
                {
                    builder.Append(" LEFT OUTER");
                    break;
                }
                case JoinType.Right:
                {
                    builder.Append(" RIGHT");
                    break;
                }
                case JoinType.RightOuter:
                {
                    builder.Append(" RIGHT OUTER");
                    break;
                }
                case JoinType.Full:
                {
                    builder.Append(" FULL");
                    break;
                }
                case JoinType.FullOuter:
                {
                    builder.Append(" FULL OUTER");
                    break;
                }
            }

            builder.Append(" JOIN ");

            _table.Reconstruct(builder);

            // An inner join of t with condition c prints " INNER JOIN t ON c"; without a condition
            // it prints just " INNER JOIN t".
            if (_condition != null)
            {
                builder.Append(" ON ");

                _condition.Reconstruct(builder);
            }
        }

        public TableJoinReferenceElement()
        {
            
        }

        public TableJoinReferenceElement(SourcePosition position) : base(position)
        {
        }

        public TableJoinReferenceElement(Tokenizer parser) : base(parser)
        {
        }
    }
}
