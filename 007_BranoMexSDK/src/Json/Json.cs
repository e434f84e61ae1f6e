/*
 * Enumerates JSON value kinds, the token kinds a lexer can report (including whitespace,
 * identifiers and syntax errors), and two version identifiers.
 */
namespace BranoMex.SDK.Json
{
    using System;

    public enum JsonObjectType
    {
        Object,
        Array,
        True,
        False,
        Null,
        Number,
        String,
    }

    public enum JsonTokenKind
    {
        /// <summary>
        /// EOF is the first member, so it is the zero default value of JsonTokenKind.
        /// </summary>
        EOF,

        Whitespace,

        String,
        Number,
        
        Null,
        True,
        False,

        ArrayStart,
        ArrayEnd,
        ObjectStart,
        ObjectEnd,

        NameSeparator,
        ValueSeparator,
        Identifier,

        SyntaxError
    }

    public enum JsonVersion
    {
        version_1_1,
        version_2_0,
    }
}
