/*
 * Defines the enumerations that tag parts of a parsed SQL statement, plus one validation callback
 * signature.
 */
using System;

namespace BranoMex.DataAbstract.Server.Sql
{
    #region Enum's

    /// <summary>
    /// Null is the first member, so a default ValueType reads as Null.
    /// </summary>
    public enum ValueType
    {
        Null,

        Default,

        True,

        False,

        Unknown
    }

    /// <summary>
    /// None is zero, so an unset operator reads as None; IsNull and IsNotNull also appear in
    /// UnaryOperator.
    /// </summary>
    public enum BinaryOperator
    {
        None,

        Multiply,

        Divide,

        Plus,

        Minus,

        Concat,

        Equals,

        NotEquals,

        LessThan,

        GreaterThan,

        LessOrEqualThan,

        GreaterOrEqualThan,

        IsNull,

        IsNotNull,

        Like,

        Between,

        NotBetween,

        NotIn,

        In,

        And,

        Or,

        Mod,
    }

    public enum UnaryOperator
    {
        None,

        Plus,

        Minus,

        IsNull,

        IsNotNull,

        Exists,

        Unique,

        Not,
    }

    public enum SelectQualifier
    {
        None,

        All,

        Distinct
    }

    public enum OrderSpecification
    {
        None,

        Asc,

        Desc,
    }

    /// <summary>
    /// Each aggregate has plain, Distinct and All forms; Count is zero, so an unset kind reads as
    /// Count.
    /// </summary>
    public enum SetFunctionKind
    {
        Count,

        Avg,

        Max,

        Min,

        Sum,

        CountDistinct,

        AvgDistinct,

        MaxDistinct,

        MinDistinct,

        SumDistinct,

        CountAll,

        AvgAll,

        MaxAll,

        MinAll,

        SumAll
    }

    public enum SimpleFunctionKind
    {
        Lower,
        Upper,
        CurrentDate,
        CurrentTime,
        CurrentTimeStamp,
        CharLength,
        BitLength,
        OctetLength
    }

    public enum QueryType
    {
        Select,
        Insert,
        Update,
        Delete
    }

    /// <summary>
    /// Both equals Leading plus Trailing numerically, 1 + 2 = 3, though the type has no Flags
    /// attribute.
    /// </summary>
    public enum TrimKind
    {
        Default = 0,

        Leading = 1,

        Trailing = 2,

        Both = 3
    }

    /// <summary>
    /// Each join kind has a plain and an Outer member, and an equality test on one form does not
    /// match the other.
    /// </summary>
    public enum JoinType
    {
        None,

        Inner,

        Left,

        LeftOuter,

        Right,

        RightOuter,

        Full,

        FullOuter
    }

    #endregion

    #region EventHandlers

    public delegate void SqlValidatedEventHandler(DASqlProcessor sender, SqlValidatedEventArgs e);

    #endregion
}
