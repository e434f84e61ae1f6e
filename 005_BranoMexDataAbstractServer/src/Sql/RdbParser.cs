/*
 * Value types for the SQL tokenizer. Token records a token's kind and text with the row and column
 * where it was found. RTToken pairs a kind with fixed text, kept both as a string and as a char
 * array. ParserException carries parse errors with the usual exception constructors.
 */
using System;

namespace BranoMex.DataAbstract.Server.Sql
{
    public class Token
    {
        private int fRow;
        private int fColumn;
        private TokenKind fKind;
        private string fValue;

        public Token(int row, int column, TokenKind kind, string value)
        {
            fRow = row;
            fColumn = column;
            fKind = kind;
            fValue = value;
        }

        public int Row
        {
            get { return fRow; }
            set { fRow = value; }
        }

        public int Column
        {
            get { return fColumn; }
            set { fColumn = value; }
        }

        public TokenKind Kind
        {
            get { return fKind; }
            set { fKind = value; }
        }

        public string Value
        {
            get { return fValue; }
            set { fValue = value; }
        }

        /// <summary>
        /// Whitespace and comment tokens both count as whitespace, so code that skips insignificant
        /// tokens can test this one property. Every other kind returns false.
        /// </summary>
        public bool IsWhitespace
        {
            get
            {
                switch (fKind)
                {
                    case TokenKind.Whitespace:
                    case TokenKind.Comment:
                        return true;
                }
                return false;
            }
        }
    }

    /// <summary>
    /// All three properties have private setters, so an instance's kind and text cannot change
    /// after construction.
    /// </summary>
    class RTToken
    {
        private TokenKind fTokenKind;
        private char[] fValueChars;
        private String fValue;

        public RTToken(TokenKind kind, String value)
        {
            TokenKind = kind;
            Value = value;
            // value must be non-null, since ToCharArray is called on it.
            ValueChars = value.ToCharArray();
        }

        public TokenKind TokenKind
        {
            get { return fTokenKind; }
            private set { fTokenKind = value; }
        }

        public Char[] ValueChars
        {
            get { return fValueChars; }
            private set { fValueChars = value; }
        }

        public String Value
        {
            get { return fValue; }
            private set { fValue = value; }
        }
    }

    class ParserException : Exception
    {
        /// <summary>
        /// Deserialization constructor, which lets the exception be rebuilt from serialized data.
        /// </summary>
        public ParserException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context): base(info, context)
        {
        }

        public ParserException(String message, Exception innerException): base(message, innerException)
        {
        }

        public ParserException(String message): base(message)
        {
        }

        public ParserException(): base()
        {
        }
    }
}
