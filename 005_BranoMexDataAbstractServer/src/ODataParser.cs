/*
 * Declares the internal enums an OData parser works with: response format, filter node kinds,
 * binary and unary operators, lexer tokens and parser error codes.
 */
using System;
using BranoMex.DataAbstract.Collections;
using BranoMex.DataAbstract.Expressions;
using BranoMex.DataAbstract.Schema;

namespace BranoMex.DataAbstract.Server
{
    enum ODataFormat
    {
        Atom,
        Json
    }

    enum ODataFilterKind
    {
        Field,
        Parameter,
        Value,
        Binary,
        Unary,
        Call
    }

    enum ODataBinaryOperator
    {
        Eq,
        Ne,
        Gt,
        Ge,
        Lt,
        Le,
        And,
        Or,
        Add,
        Sub,
        Mul,
        Div,
        Mod
    }

    enum ODataUnaryOperator
    {
        Not
    }

    /// <summary>
    /// Each operator token matches an operator enum member by suffix, but the values differ:
    /// OperatorEq is 9 while Eq is 0. OperatorNot also sits between OperatorOr and OperatorAdd.
    /// Mapping must therefore go member by member, not by cast.
    /// </summary>
    enum ODataToken
    {
        EOF,
        Whitespace,
        Identifier,
        String,
        Number,
        OpeningParenthesis,
        ClosingParenthesis,
        Dot,
        Comma,
        OperatorEq,
        OperatorNe,
        OperatorGt,
        OperatorGe,
        OperatorLt,
        OperatorLe,
        OperatorAnd,
        OperatorOr,
        OperatorNot,
        OperatorAdd,
        OperatorSub,
        OperatorMul,
        OperatorDiv,
        OperatorMod,
        Null
    }

    enum ParserErrorKind
    {
        NoError,
        CommentError,
        StringError,
        CharError,
        SyntaxError,
        UnclosedString
    }
}
