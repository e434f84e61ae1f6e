/*
 * Enumerates SQL token kinds in groups: end of input and whitespace, then literals and
 * identifiers, then punctuation and operators, then keywords, with a few dialect keywords last.
 */
using System;

namespace BranoMex.DataAbstract.Server.Sql
{
    /// <summary>
    /// Members take implicit values in declaration order, so inserting one shifts every later
    /// value; new kinds belong at the end wherever numbers are stored or compared.
    /// </summary>
    public enum TokenKind
    {
        /// <summary>
        /// EOF is zero, so a default TokenKind reads as end of input.
        /// </summary>
        EOF,                // // End of file
        Whitespace,         // Skip // Whitespace
        Identifier,         // Identifier
        Parameter,          // Parameter
        IntNumber,          // Int literal
        FloatNumber,        // Float literal
        BitNumber,          // Bit literal
        HexNumber,          // Hex literal
        String,             // String literal
        NationalString,     // National String literal
        IdentifierString,   // Quoted identifier
        Comment,            // Comment
        Comma,              // ,
        MinusSign,          // -
        Percent,            // %
        Ampersand,          // &
        LeftParenthesis,    // (
        RightParenthesis,   // )
        Asterisk,           // *
        PlusSign,           // +
        Period,             // .
        Solidus,            // /
        Semicolon,          // ;
        LessThan,           // <
        Equals,             // =
        GreaterThan,        // >
        QuestionMark,       // ?
        Underscore,         // _
        VerticalBar,        // |
        LeftBracket,        // [
        RightBracket,       // ]
        /// <summary>
        /// Two-character operators have kinds of their own, separate from the one-character kinds
        /// they are spelled with.
        /// </summary>
        NotEquals,          // <> 
        GreaterThanOrEquals,// >=  
        LessThanOrEquals,   // <=  
        ConcatenationOperator, // ||
        DoublePeriod,       // ..
        IdentStart,         // :
        /// <summary>
        /// Members from All onward name SQL keywords; the earlier ones are literals, punctuation
        /// and operators.
        /// </summary>
        All,
        By,
        Corresponding,
        From,
        Into,
        Set,
        Union,
        Where,
        Except,
        Intersect,
        Order,
        Asc,
        Desc,
        Values,
        Select,
        Distinct,
        As,
        Join,
        Inner,
        Natural,
        Group,
        Having,
        Left,
        Outer,
        Right,
        Full,
        On,
        And,
        Or,
        Not,
        Exists,
        Null,
        Is,
        Between,
        Like,
        In,
        False,
        True,
        Unknown,
        Cast,
        Substring,
        For,
        CurrentDate,
        CurrentTime,
        CurrentTimestamp,
        Lower,
        Upper,
        /// <summary>
        /// CharLength and CharacterLength are separate kinds for the two spellings of one function,
        /// while SimpleFunctionKind has only CharLength.
        /// </summary>
        CharLength,
        CharacterLength,
        BitLength,
        OctetLength,
        Avg,
        Sum,
        Min,
        Max,
        Count,
        Trim,
        Leading,
        Trailing,
        Both,
        Insert,
        Update,
        Delete,
        // MSSQL SPECIFIC
        Top,
        Skip,
        Over
    }
}
