/*
 * Exception for BSON errors; the two-argument constructor fills one placeholder through
 * string.Format.
 */
using System;

namespace BranoMex.SDK
{

    public class BsonException : Exception
    {
        public BsonException(string message) : base(message) {}
        public BsonException(string message, Object args) : base(string.Format(message, args)) { }
    }
}
