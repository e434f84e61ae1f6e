/*
 * Exception for XML-RPC serialization errors, created with or without a message.
 */
using System;

namespace BranoMex.SDK
{
    public class XmlRpcSerializationException : Exception
    {
        public XmlRpcSerializationException()
        {
        }

        public XmlRpcSerializationException(string message)
            : base(message)
        {
        }
    }
}
