using System.Linq;
using System.Linq.Expressions;
using BranoMex.DataAbstract.Utils;
using BranoMex.SDK;
using BranoMex.DataAbstract.Schema;
using BranoMex.SDK.Types;
using BranoMex.SDK.Server;
using BranoMex.DataAbstract.Server;
using BranoMex.DataAbstract.Expressions;
using System.Xml.Serialization;
using BranoMex.DataAbstract.Linq;
using System.Runtime.CompilerServices;
using BranoMex.DataAbstract.Mapping;
using BranoMex.DataAbstract.Xml;
using BranoMex.DataAbstract.Json;

namespace BranoMex.DataAbstract.Linq
{
    /// <summary>
    /// How far the next line of generated text moves in: unchanged, one level in, or one level out.
    /// </summary>
    internal enum Indentation
    {
        Same,
        Inner,
        Outer
    }

    /// <summary>
    /// Join forms used when building SQL from LINQ.
    /// </summary>
    public enum JoinType
    {
        CrossJoin,
        InnerJoin,
        CrossApply,
        OuterApply,
        LeftOuter
    }

    /// <summary>
    /// Custom node types for SQL built from LINQ.
    /// </summary>
    public enum LinqExpressionType
    {
        /// <summary>
        /// Starts at 0xffff so these values stay above the standard ExpressionType values; later
        /// members count up from 0x10000.
        /// </summary>
        Table = 0xffff,
        Column,
        Select,
        Projection,
        Join,
        Aggregate,
        Scalar,
        Exists,
        In,
        /// <summary>
        /// Grouping is not SQL itself; it carries the group-by keys.
        /// </summary>
        Grouping,  // not a sql construct, but used for group-by
        AggregateSubquery, // a subquery that has been lifted to the group-by 
        IsNull, // ISNULL([catalog.]schema.function(args), value)
        Between, // expr BETWEEN expr AND expr
        RowCount,  // ROWCOUNT
        NamedValue, // a named value within a projection
        /// <summary>
        /// Null test used to detect rows that came from the outer side of a join.
        /// </summary>
        OuterJoined, // a test for not null that indicates a column came from the outer joined side of a join
    }

}
