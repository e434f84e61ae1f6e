/*
 * Defines the enums of a SQL syntax model in the nested DASQL namespace: date parts, join kinds,
 * ordering, query types, select qualifiers, set and simple functions, tokens, trim kinds,
 * operators and literal value kinds. Several enums add alias members that reuse an existing value,
 * so two names compare equal, and Enum.ToString on such a value may give either name. Members
 * without '=' take the previous value plus one, starting from zero, so inserting a member shifts
 * every later value, and aliases follow their targets.
 */
using System;
using BranoMex.DataAbstract.Schema;
using BranoMex.DataAbstract.Collections;
using BranoMex.DataAbstract.Expressions;

namespace BranoMex.DataAbstract.Server
{
    namespace DASQL
    {
        public enum DatePartKind
        {
            Second,
            Minute,
            Hour,
            Day,
            Week,
            Month,
            Year
        }
        
        /// <summary>
        /// None is declared first and so is 0, the value a JoinType field holds when it is never
        /// set.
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
        
        public enum OrderSpecification
        {
            None,
            Asc,
            Desc
        }
        
        public enum QueryType
        {
            Select,
            Insert,
            Update,
            Delete
        }
        
        public enum SelectQualifier
        {
            None,
            All,
            Distinct
        }
        
        /// <summary>
        /// The members form three blocks of five: the plain kinds are 0 to 4, the Distinct kinds 5
        /// to 9 and the All kinds 10 to 14.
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
            SumAll,
            // the names the query generators use
            DbAvg = AvgAll,
            /// <summary>
            /// Each Db name equals an All kind; for example, DbCount is CountAll, which is 10. A
            /// switch cannot list both names as cases, because the C# compiler rejects duplicate
            /// case values.
            /// </summary>
            DbCount = CountAll,
            DbMax = MaxAll,
            DbMin = MinAll,
            DbSum = SumAll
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
            OctetLength,
            /// <summary>
            /// Differs from CurrentTimeStamp only in the case of one letter and holds the same
            /// value.
            /// </summary>
            CurrentTimestamp = CurrentTimeStamp
        }
        
        /// <summary>
        /// Token kinds run from punctuation through keywords to date parts. EOF is declared first,
        /// so it is 0.
        /// </summary>
        public enum TokenKind
        {
            EOF,
            Whitespace,
            Identifier,
            Parameter,
            IntNumber,
            FloatNumber,
            BitNumber,
            HexNumber,
            String,
            NationalString,
            IdentifierString,
            Comment,
            Comma,
            MinusSign,
            Percent,
            Ampersand,
            ParenthesisLeft,
            ParenthesisRight,
            Asterisk,
            PlusSign,
            Period,
            Solidus,
            Semicolon,
            LessThan,
            Equals,
            GreaterThan,
            QuestionMark,
            Underscore,
            VerticalBar,
            BracketLeft,
            BracketRight,
            NotEquals,
            GreaterThanOrEquals,
            LessThanOrEquals,
            ConcatenationOperator,
            DoublePeriod,
            IdentStart,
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
            CharLength,
            CharacterLength,
            BitLength,
            OctetLength,
            Coalesce,
            Avg,
            Sum,
            Min,
            Max,
            Count,
            Trim,
            TrimLeft,
            TrimRight,
            Leading,
            Trailing,
            Both,
            Insert,
            Update,
            Delete,
            Top,
            Skip,
            Over,
            Case,
            When,
            Then,
            Else,
            End,
            Iif,
            DatePart,
            Second,
            Minute,
            Hour,
            Day,
            Week,
            Month,
            Year,
            // spellings the parser uses for the tokens the tokenizer gives
            DecNumber,
            /// <summary>
            /// DecNumber, just above, has no '=', so it takes Year's value plus one and is a kind
            /// of its own. The members from here on are aliases and add no new values.
            /// </summary>
            RealNumber = FloatNumber,
            BinString = BitNumber,
            HexString = HexNumber,
            /// <summary>
            /// Colon shares Parameter's value, so a check for Colon is also true for a token of
            /// kind Parameter.
            /// </summary>
            Colon = Parameter,
            Current_Date = CurrentDate,
            Current_Time = CurrentTime,
            Current_Timestamp = CurrentTimestamp,
            Char_Length = CharLength,
            Bit_Length = BitLength,
            Octet_Length = OctetLength,
            Extract = DatePart
        }
        
        /// <summary>
        /// Both is 0, Leading equals Left at 1, and Trailing equals Right at 2.
        /// </summary>
        public enum TrimKind
        {
            Both,
            Left,
            Right,
            Leading = Left,
            Trailing = Right
        }
        
        /// <summary>
        /// None is 0, the default, and Unknown is declared equal to it, so an unset operator also
        /// equals Unknown.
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
            // spellings the expression classes and query generators use
            Add = Plus,
            Subtract = Minus,
            /// <summary>
            /// Subtract and Substract are both spellings of Minus, which is 4.
            /// </summary>
            Substract = Minus,
            Equal = Equals,
            NotEqual = NotEquals,
            Less = LessThan,
            Greater = GreaterThan,
            LessOrEqual = LessOrEqualThan,
            GreaterOrEqual = GreaterOrEqualThan,
            Modulo = Mod,
            Unknown = None
        }
        
        /// <summary>
        /// IsNull and IsNotNull also exist in BinaryOperator but with other values: 3 and 4 here,
        /// against 12 and 13 there. A value therefore cannot be cast from one enum to the other.
        /// </summary>
        public enum UnaryOperator
        {
            None,
            Plus,
            Minus,
            IsNull,
            IsNotNull,
            Exists,
            Unique,
            Not
        }
        
        /// <summary>
        /// Its name matches System.ValueType, so code that imports both System and this namespace
        /// has to qualify it.
        /// </summary>
        public enum ValueType
        {
            Null,
            Default,
            True,
            False,
            Unknown
        }
    }
}
