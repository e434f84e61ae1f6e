using System;

namespace BranoMex.DataAbstract.Server
{
    /// <summary>
    /// Token kinds for the SQL lexer. Max comes last, so it can size arrays indexed by token.
    /// </summary>
    enum Token
    {
        EOF,
        Comment,
        Whitespace,
        Identifier,
        Semicolon,
        Comma,
        Period,
        Colon,
        OpenRound,
        CloseRound,
        OpenBlock,
        CloseBlock,
        Assignment,
        Equal,
        NotEqual,
        Less,
        LessOrEqual,
        Greater,
        GreaterOrEqual,
        Plus,
        Minus,
        Divide,
        Multiply,
        Integer,
        Real,
        String,
        Int64,
        Max,
        // spellings the macro parser reads: the lexer gives Integer and Real
        Int32 = Integer,
        Float = Real,
        // the where parser's name for the ':' before a parameter name
        CollectionParameter = Colon
    }
}
